/*
 * Computes Lab colours for a whole photo or for a rectangle of it, and has a Flush step.
 */
using System.Drawing;

namespace ZaldeZo
{
	public interface IStatisticsFactory
	{
		LabColor ComputePhotoColor(IPhoto photo);
		LabColor ComputeAreaColor(IPhoto photo, Rectangle area);
		void Flush();
	}
}
