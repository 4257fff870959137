// Plain stand-in for the SlimDX DirectX renderer, which can't be had on this machine.
// It draws nothing on a GPU; it only offers the types and members the project calls.
// This file holds the Direct3D9 object, adapter queries, the device and its settings.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// Result codes a device can report. The stand-in device never reports them, but callers
    /// compare against them.
    /// </summary>
    public static class ResultCode
    {
        public static Result DeviceLost
        {
            get { return new Result(-2); }
        }

        public static Result DeviceNotReset
        {
            get { return new Result(-3); }
        }
    }

    /// <summary>
    /// Describes what a device can do. The stand-in reports a capable hardware device so the
    /// callers take their usual path.
    /// </summary>
    public sealed class Capabilities
    {
        private readonly DeviceCaps deviceCaps;
        private readonly FilterCaps textureFilterCaps;

        internal Capabilities(DeviceCaps deviceCaps, FilterCaps textureFilterCaps)
        {
            this.deviceCaps = deviceCaps;
            this.textureFilterCaps = textureFilterCaps;
        }

        public DeviceCaps DeviceCaps
        {
            get { return deviceCaps; }
        }

        public FilterCaps TextureFilterCaps
        {
            get { return textureFilterCaps; }
        }
    }

    /// <summary>
    /// The mode the adapter's display is in.
    /// </summary>
    public struct DisplayMode
    {
        private readonly Format format;

        internal DisplayMode(Format format)
        {
            this.format = format;
        }

        public Format Format
        {
            get { return format; }
        }
    }

    /// <summary>
    /// One graphics adapter. The stand-in has a single one showing a 32-bit desktop.
    /// </summary>
    public sealed class AdapterInformation
    {
        internal AdapterInformation()
        {
        }

        public DisplayMode CurrentDisplayMode
        {
            get { return new DisplayMode(Format.X8R8G8B8); }
        }
    }

    /// <summary>
    /// Entry point that lists the adapters and their capabilities.
    /// </summary>
    public class Direct3D
    {
        private readonly ReadOnlyCollection<AdapterInformation> adapters;

        public Direct3D()
        {
            adapters = new ReadOnlyCollection<AdapterInformation>(
                new AdapterInformation[] { new AdapterInformation() });
        }

        public IList<AdapterInformation> Adapters
        {
            get { return adapters; }
        }

        public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            if (adapter < 0 || adapter >= adapters.Count)
            {
                throw new ArgumentOutOfRangeException("adapter");
            }

            return new Capabilities(DeviceCaps.HWTransformAndLight | DeviceCaps.PureDevice,
                                    FilterCaps.MinLinear | FilterCaps.MinAnisotropic |
                                    FilterCaps.MagLinear | FilterCaps.MagAnisotropic);
        }
    }

    /// <summary>
    /// How the device presents its back buffer.
    /// </summary>
    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public Format AutoDepthStencilFormat { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public Format BackBufferFormat { get; set; }
    }

    /// <summary>
    /// A rendering device. Creation always succeeds, the device is never lost, and scenes,
    /// clears and presents do nothing. It only keeps the scissor rectangle, which callers read
    /// back.
    /// </summary>
    public class Device : IDisposable
    {
        private readonly Capabilities capabilities;
        private Rectangle scissorRect;

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle,
                      CreateFlags createFlags, PresentParameters[] presentParameters)
        {
            if (direct3D == null)
            {
                throw new ArgumentNullException("direct3D");
            }

            capabilities = direct3D.GetDeviceCaps(adapter, deviceType);
            ApplyPresentParameters(presentParameters);
        }

        public Capabilities Capabilities
        {
            get { return capabilities; }
        }

        /// <summary>
        /// Starts as the whole back buffer, and goes back to it on Reset.
        /// </summary>
        public Rectangle ScissorRect
        {
            get { return scissorRect; }
            set { scissorRect = value; }
        }

        public Result TestCooperativeLevel()
        {
            return Result.Ok;
        }

        public void Reset(PresentParameters[] presentParameters)
        {
            ApplyPresentParameters(presentParameters);
        }

        public void SetRenderState(RenderState state, bool value)
        {
        }

        public void SetRenderState<T>(RenderState state, T value) where T : struct
        {
        }

        public void SetSamplerState(int sampler, SamplerState type, TextureFilter textureFilter)
        {
        }

        public Result Clear(ClearFlags clearFlags, Color4 color, float zdepth, int stencil)
        {
            return Result.Ok;
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void Present()
        {
        }

        public void Dispose()
        {
        }

        private void ApplyPresentParameters(PresentParameters[] presentParameters)
        {
            if (presentParameters == null || presentParameters.Length == 0 || presentParameters[0] == null)
            {
                throw new ArgumentException("At least one PresentParameters is needed.", "presentParameters");
            }

            scissorRect = new Rectangle(0, 0, presentParameters[0].BackBufferWidth,
                                        presentParameters[0].BackBufferHeight);
        }
    }
}
