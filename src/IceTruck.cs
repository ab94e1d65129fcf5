/*
 * Drives the player car's music and jump input. Music starts once the car reports that the game
 * has started. After a crash its pitch slides to zero and the music stops. Space sets the car
 * spinning and plays a jump sound. A one-time tooltip stays up until the first successful jump,
 * and a PlayerPrefs flag keeps it from coming back on later runs.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerCar))]
public class IceTruck : MonoBehaviour
{
    public AudioSource music;
    public AudioSource jumpSound;
      
    private PlayerCar mPlayerCar;   

    private const float fMusicDieTime = 3;

    private bool bHandledGameStart = false;
    private bool bMusicEnabled = false;
    private readonly static string strTooltipName = "JumpTooltip";
    private bool bTooltipShown = false;
    
    private void Awake()
    {
        mPlayerCar = GetComponent<PlayerCar>();
        
        // A stored 0, or no key at all, means the player has never jumped, so the tooltip is
        // raised.
        if (PlayerPrefs.GetInt(strTooltipName, 0) == 0)
        {
            MainMenu.Instance.tooltip = strTooltipName.l();
            bTooltipShown = true;
        }
    }

    private void HideTooltip()
    {
        if (bTooltipShown)
        {            
            PlayerPrefs.SetInt(strTooltipName, 1);
            bTooltipShown = false;
        }
    }
    
    private void Update()
    {
        // The flag makes the start handling run once, on the first frame that gameStarted is seen.
        if( !bHandledGameStart && mPlayerCar.gameStarted)
        {
            EnableMusic();
            bHandledGameStart = true;
        }

        // Fade out music when car is having fun in traffic.
        if (bMusicEnabled && mPlayerCar.car.HasCrashed)
        {
            music.volume = 1;
            float fMin = 0;
            // Pitch falls by deltaTime/3 each frame and never rises or goes below 0, so from pitch
            // 1 it reaches 0 after about 3 seconds, e.g. 180 frames at 60 fps.
            music.pitch = Mathf.Min(Mathf.Max( fMin, music.pitch - Time.deltaTime / fMusicDieTime), music.pitch);
            if( music.pitch < float.Epsilon )
            {
                DisableMusic();
            }
        }
        
        if( Input.GetKeyDown(KeyCode.Space)) {
            OnSwipeUp();
        }   
    }

    private void OnSwipeUp()
    {
        DoAction();
    }

    private void DoAction()
    {
        // There is no jump while a spin is running or when the car has no Autobahn, and in those
        // cases the tooltip also stays.
        if (mPlayerCar.car.spinning || mPlayerCar.car.Autobahn == null)
            return;

        mPlayerCar.car.spinning = true;
        jumpSound.Play();
        HideTooltip();
    }

    public void EnableMusic()
    {
        if( bMusicEnabled || mPlayerCar.car.HasCrashed )
            return;

        bMusicEnabled = true;
        music.pitch = 1;
        music.Play();
    }

    public void DisableMusic()
    {
        if( !bMusicEnabled )
            return;

        bMusicEnabled = false;
        music.Stop();
    }
}
