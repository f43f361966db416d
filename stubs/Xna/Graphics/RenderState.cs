// Stand-in for the XNA Framework 3.1 graphics device (Windows / Xbox 360 only), written for this project from its callers.

namespace Microsoft.Xna.Framework.Graphics
{
    #region Enums
    /// <summary>
    /// XNA's enums here have more members than this stub declares; those declared keep XNA's
    /// numeric values.
    /// </summary>
    public enum CompareFunction
    {
        Greater = 5,
        Always = 8
    }

    public enum CullMode
    {
        None = 1,
        CullCounterClockwiseFace = 3
    }

    public enum Blend
    {
        Zero = 1,
        One,
        SourceAlpha = 5,
        InverseSourceAlpha
    }

    public enum TextureAddressMode
    {
        Wrap = 1,
        Mirror
    }

    public enum TextureFilter
    {
        Linear = 2,
        Anisotropic
    }
    #endregion

    /// <summary>
    /// Holds the values set; nothing is rendered.
    /// </summary>
    public class RenderState
    {
        internal RenderState()
        {
            AlphaFunction = CompareFunction.Always;
            CullMode = CullMode.CullCounterClockwiseFace;
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
        }

        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class SamplerState
    {
        internal SamplerState()
        {
            AddressU = TextureAddressMode.Wrap;
            AddressV = TextureAddressMode.Wrap;
            MagFilter = TextureFilter.Linear;
            MinFilter = TextureFilter.Linear;
            MipFilter = TextureFilter.Linear;
        }

        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] _states = new SamplerState[16];

        internal SamplerStateCollection()
        {
        }

        public SamplerState this[int index]
        {
            get
            {
                if (_states[index] == null)
                {
                    _states[index] = new SamplerState();
                }
                return _states[index];
            }
        }
    }
}
