// Plain stand-in for the SlimDX DirectX renderer, which can't be had on this machine.
// It draws nothing on a GPU; it only offers the types and members the project calls.
// This file holds the Direct3D9 enumerations, with only the names the project uses.

using System;

namespace SlimDX.Direct3D9
{
    public enum DeviceType
    {
        Hardware = 1
    }

    [Flags]
    public enum CreateFlags
    {
        PureDevice = 1,
        SoftwareVertexProcessing = 2,
        HardwareVertexProcessing = 4
    }

    [Flags]
    public enum DeviceCaps
    {
        HWTransformAndLight = 1,
        PureDevice = 2
    }

    [Flags]
    public enum FilterCaps
    {
        MinLinear = 1,
        MinAnisotropic = 2,
        MagLinear = 4,
        MagAnisotropic = 8
    }

    public enum Format
    {
        A8R8G8B8 = 1,
        X8R8G8B8 = 2,
        D16 = 3
    }

    public enum SwapEffect
    {
        Discard = 1
    }

    [Flags]
    public enum ClearFlags
    {
        Target = 1,
        ZBuffer = 2
    }

    public enum RenderState
    {
        AlphaBlendEnable = 1,
        SourceBlend = 2,
        DestinationBlend = 3,
        ScissorTestEnable = 4
    }

    public enum SamplerState
    {
        MagFilter = 1,
        MinFilter = 2
    }

    public enum TextureFilter
    {
        Linear = 1,
        Anisotropic = 2
    }

    public enum Blend
    {
        SourceAlpha = 1,
        InverseSourceAlpha = 2
    }

    [Flags]
    public enum Usage
    {
        None = 0
    }

    public enum Pool
    {
        Managed = 1
    }

    [Flags]
    public enum Filter
    {
        None = 0
    }

    [Flags]
    public enum SpriteFlags
    {
        AlphaBlend = 1
    }
}
