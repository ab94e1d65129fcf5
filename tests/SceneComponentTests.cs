using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Scene components with rules of their own: the tiled background's quad and the pooled crash sounds.
public class SceneComponentTests
{
	// A tiled image on a rect of that size and pivot, drawn once (the frame's graphic rebuild runs OnFillVBO).
	static RawTiledImage Tiled(Vector2 size, Vector2 pivot, int texSize, bool scaleWithDpi, Vector2 uvScale)
	{
		TestEnv.Fresh();
		RawTiledImage image = new GameObject("Background").AddComponent<RawTiledImage>();
		image.rectTransform.sizeDelta = size;
		image.rectTransform.pivot = pivot;
		image.texture = new Texture2D(texSize, texSize);
		image.scaleWithDpi = scaleWithDpi;
		image.uvScale = uvScale;
		Engine.Frame(1f / 30f);
		return image;
	}

	// Corners bottom-left, top-left, top-right, bottom-right, each with the UV of the same corner.
	static void AssertQuad(RawTiledImage image, float x0, float y0, float x1, float y1, float u, float v)
	{
		List<UIVertex> q = image.LastVertices;
		Assert.Equal(4, q.Count);
		float[][] want = {
			new[] { x0, y0, 0f, 0f }, new[] { x0, y1, 0f, v }, new[] { x1, y1, u, v }, new[] { x1, y0, u, 0f } };
		for (int i = 0; i < 4; i++) {
			Assert.Equal(want[i][0], q[i].position.x, 3);
			Assert.Equal(want[i][1], q[i].position.y, 3);
			Assert.Equal(want[i][2], q[i].uv0.x, 4);
			Assert.Equal(want[i][3], q[i].uv0.y, 4);
		}
		Assert.Equal(u, image.uvRect.width, 4);
		Assert.Equal(v, image.uvRect.height, 4);
	}

	[Fact]
	public void TiledImageRepeatsTheTextureAtItsPhysicalSize()
	{
		Vector2 centre = new Vector2(0.5f, 0.5f);
		try {
			// The example's background at 320 dpi: 1280x720 px hold 652 x 366.75 texels of the reference
			// 163 dpi, so a 64 px tile repeats 10.1875 x 5.73 times; 367 texels is odd, so the top edge
			// stops at 367/368 of the height.
			Screen.dpi = 320f;
			RawTiledImage image = Tiled(new Vector2(1280f, 720f), centre, 64, true, Vector2.one);
			AssertQuad(image, -640f, -360f, 640f, 720f * (367f / 368f - 0.5f), 10.1875f, 366.75f / 64f);

			// A new texture size re-fills the quad: a 32 px tile repeats twice as often.
			image.texture = new Texture2D(32, 32);
			Engine.Frame(1f / 30f);
			AssertQuad(image, -640f, -360f, 640f, 720f * (367f / 368f - 0.5f), 20.375f, 366.75f / 32f);

			// Without scaleWithDpi, or on a screen of unknown density (0), one texel is one pixel.
			AssertQuad(Tiled(new Vector2(1280f, 720f), centre, 64, false, Vector2.one), -640f, -360f, 640f, 360f, 20f, 11.25f);
			Screen.dpi = 0f;
			AssertQuad(Tiled(new Vector2(1280f, 720f), centre, 64, true, Vector2.one), -640f, -360f, 640f, 360f, 20f, 11.25f);

			// The comment's case: 326 px at 326 dpi give 163 texels (odd: the right edge at 163/164); the
			// pivot at the corner puts the quad at 0..size; uvScale multiplies the repeats.
			Screen.dpi = 326f;
			AssertQuad(Tiled(new Vector2(326f, 100f), Vector2.zero, 64, true, new Vector2(1f, 2f)),
				0f, 0f, 326f * 163f / 164f, 100f, 163f / 64f, 100f / 64f);
		} finally {
			Screen.dpi = 320f;
		}
	}

	// A crash sound of the example's scene: the player car's SoundEffectSet spawns it from the
	// SoundEffects pool; it goes back when its clip has played, also while game time stands still.
	[Fact]
	public void CrashSoundGoesBackToItsPoolWhenPlayed()
	{
		TestEnv.Boot();
		SoundEffectSet set = Engine.Live<SoundEffectSet>().First();
		SpawnPool pool = Autobahn.Instance.SoundEffectsPool;
		set.minDistance = 20f;

		SoundEffect sfx = set.SpawnSoundEffect(new Vector3(0f, 0f, 50f));
		AudioSource audio = sfx.GetComponent<AudioSource>();
		Assert.True(pool.IsSpawned(sfx.transform));
		Assert.Same(pool.transform, sfx.transform.parent);
		Assert.True(audio.isPlaying);
		Assert.Contains(audio.clip, set.audioClips);
		Assert.Equal(20f, audio.minDistance);
		Assert.Equal(new Vector3(0f, 0f, 50f), sfx.transform.position);

		// The longest crash clip lasts 1.5 s (45 frames); one frame more for the despawn.
		Program.Frames(Mathf.CeilToInt(audio.clip.length * 30f) + 2);
		Assert.False(sfx.gameObject.activeSelf);
		Assert.False(pool.IsSpawned(sfx.transform));

		// Under the game-over TimeLock (time scale 0) the next one reuses it and still goes back.
		Autobahn.Instance.GetComponent<TimeLock>().Lock();
		Assert.Same(sfx, set.SpawnSoundEffect(Vector3.zero));
		Assert.True(sfx.gameObject.activeSelf);
		Program.Frames(47);
		Assert.False(pool.IsSpawned(sfx.transform));
		Autobahn.Instance.GetComponent<TimeLock>().Unlock();
	}
}
