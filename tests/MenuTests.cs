using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// The main menu, garage, shop and back key of the example's scene, tapped as a phone taps (issue 5).
public class MenuTests
{
	static PlayerData Pd { get { return PlayerData.Instance; } }

	// The menu as after a first race: its buttons show once some game time is played.
	static void BootPlayed(long extraCoins = 0)
	{
		TestEnv.Boot();
		Pd.GameTime.AddAmount(60);
		Pd.Coins.CreditAmount(extraCoins);
		Program.Frames(1);
	}

	static void Run(params string[] lines)
	{
		foreach (string line in lines) {
			Program.Run(line);
		}
	}

	static GameObject Live(string name)
	{
		return Engine.Find(name).First(go => go.activeInHierarchy);
	}

	static string CarMaterial()
	{
		return PlayerCar.active.GetComponentInChildren<MaterialChanger>().gameObject.renderer.material.name;
	}

	static ParkingSpace Space(string model)
	{
		return Engine.Live<ParkingSpace>().First(ps => ps.carPrefab.modelName == model);
	}

	static string Checked()
	{
		return string.Join(",", Engine.Live<ParkingSpace>().Where(ps => ps.checkbox.GetComponent<Checkbox>().Checked).Select(ps => ps.carPrefab.modelName));
	}

	static Vector3 CameraAt { get { return Camera.main.transform.position; } }

	// Jobs

	[Fact]
	public void ColourArrowsStepTheCarAndTheColourIsKeptAtTheNextStart()
	{
		TestEnv.Boot();
		string folder = Engine.DataFolder;
		Run("tap CarUpBtn");
		Assert.Equal("Blue", CarMaterial());
		Run("tap CarDownBtn", "tap CarDownBtn");
		Assert.Equal("Black", CarMaterial());
		Run("key Space", "frames 2");
		Assert.Equal("Black", PlayerPrefs.GetString("Color_Coupe"));

		TestEnv.Fresh();
		SceneBuilder.Boot(folder);
		Program.Frames(30);
		Assert.Equal("Black", CarMaterial());
	}
}
