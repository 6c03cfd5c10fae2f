using Microsoft.Xna.Framework.Audio;

namespace Alternex {
	// XNA 3.x's SoundEffect.Play(volume), which MonoGame lacks: plays at that volume with no
	// pitch change and no pan.
	public static class SoundEffectExtensions {
		public static bool Play(this SoundEffect sound, float volume) {
			return sound.Play(volume, 0, 0);
		}
	}
}
