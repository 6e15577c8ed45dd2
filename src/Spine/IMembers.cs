/*
 * Declares Spine blend and attachment kinds, texture wrap modes, and the texture loader contract
 * for atlas pages.
 */
namespace Spine {
	public enum BlendMode { normal, additive, multiply, screen }

	public enum AttachmentType { region, boundingbox, mesh, skinnedmesh }

	public interface TextureLoader {
		void Load (AtlasPage page, string path);
		void Unload (object texture);
	}

	public enum TextureWrap { MirroredRepeat, ClampToEdge, Repeat }
}
