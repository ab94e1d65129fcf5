/*
 * Runs the game-over screen. On start it shows the Everyplay panel only when recording is ready
 * and a pooled thumbnail exists. Its buttons either open other views or close the screen. Closing
 * blanks the camera, plays the GamePanel hide animation and then calls GameOverMenu.DoClose.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverCanvas : MonoBehaviour {

	public Text damageCausedLabel;
	public Text totalDamageLabel;
	public CanvasGroup everyplayPanel;
	public RawImage everyplayImage;

	void Start () {
		// The panel stays hidden unless a thumbnail is found below.
		everyplayPanel.gameObject.SetActive(false);

		Texture2D thumbnail = null;
		EveryplayThumbnailPool pool = EveryplayManager.Instance.GetComponent<EveryplayThumbnailPool>();
		if (Everyplay.IsReadyForRecording() && pool.availableThumbnailCount > 0) {
			thumbnail = pool.thumbnailTextures[0];
		}
		if (thumbnail != null) {
			
			everyplayImage.texture = thumbnail;
			
			int width = thumbnail.width;
			int height = thumbnail.height;
			
			float targetWidth = everyplayImage.GetComponent<RectTransform>().rect.width;
			float targetHeight = everyplayImage.GetComponent<RectTransform>().rect.height;
			
			float aspect = (float)height / (float)width;
			
			// Crops the image horizontally to the height-to-width ratio, centred. A 256x128
			// thumbnail gives aspect 0.5 and uvRect (0.25, 0, 0.5, 1), which is the middle half of
			// the width at full height.
			everyplayImage.uvRect = new Rect(0.5f - aspect * 0.5f, 0f, aspect, 1f);
			
			everyplayImage.enabled = true;
			
			//Show panel
			everyplayPanel.gameObject.SetActive(true);
		}
	}
	
	#region Animation events
	private void OnShownAnimationCompleted()
	{
		GameScene.AskForReview();
	}
	#endregion
	
	private void Close()
	{
		Camera camera = Camera.main;
		camera.backgroundColor = Color.black;
		camera.clearFlags = CameraClearFlags.Color;
		// A culling mask of 0 renders no layers, so only the black clear colour shows while the
		// panel hides.
		camera.cullingMask = 0;
		GetComponent<GamePanel>().Close(() =>
		                                {
			GameOverMenu.Instance.DoClose();
		});
	}

	public void HomeBtnClick()
	{
		Close();
	}
	
	public void StatsBtnClick()
	{
		GameScene.ShowLeaderboards();
	}
	
	public void PlayBtnClick()
	{
		// Set before Close so that DoClose sees it and skips the interstitial.
		MainMenu.StartQueued = true;
		Close();
	}
	
	public void EveryplayBtnClick()
	{
		Everyplay.PlayLastRecording();
	}
}
