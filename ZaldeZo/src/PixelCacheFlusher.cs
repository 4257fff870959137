using System.Threading;
using ZaldeZo;

/// <summary>
/// Releases a photo's cached pixels, its locked buffer and decoded bitmap, once it has not been
/// used for a while. Every use calls Flush, which schedules the release again, so the release
/// only happens after a full delay without any access.
/// </summary>
internal sealed class PixelCacheFlusher
{
	private IReleasable target;

	private int delay;

	private Timer timer;

	public PixelCacheFlusher(IReleasable target, int delay)
	{
		this.target = target;
		this.delay = delay;
	}

	/// <summary>
	/// Restarts the countdown of delay milliseconds. Safe to call while the target is locked:
	/// the release runs later on a pool thread.
	/// </summary>
	public void Flush()
	{
		lock (this)
		{
			if (this.timer == null)
			{
				this.timer = new Timer(new TimerCallback(this.OnElapsed), null, this.delay, Timeout.Infinite);
			}
			else
			{
				this.timer.Change(this.delay, Timeout.Infinite);
			}
		}
	}

	private void OnElapsed(object state)
	{
		// A photo in protected mode defers the release itself until it leaves that mode.
		this.target.Release();
	}
}
