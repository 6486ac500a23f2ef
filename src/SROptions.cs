/*
 * Groups developer actions and toggles under System.ComponentModel Category attributes, for
 * testing purchases, ads, currency, building unlocks, experience and saved data. The data provider
 * and game data context are looked up on first use and cached in fields. The experience cheats
 * update saved player data, then push the new total into the game context and ask that world's
 * grid controller to unlock cells, so the view and grid follow the saved change.
 */
using UnityEngine;
using System.ComponentModel;
using BrataRen.Framework.Services;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.CityMerge.WorldArea;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge;

public class SROptions
{
	private DataProvider dataProvider;
	/// <summary>
	/// Resolved from the ServiceLocator on first access. Several methods below read the field
	/// dataProvider directly, which is non-null only because this property was touched earlier in
	/// the same method.
	/// </summary>
	private DataProvider DataProvider
	{
		get
		{
			if (dataProvider == null)
			{
				dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			}
			return dataProvider;
		}
	}

	private GameDataContext gameContext;
	/// <summary>
	/// The direct cast throws InvalidCastException if the "gamedata" entry is of another type.
	/// </summary>
	private GameDataContext Context
	{
		get
		{
			if (gameContext == null)
			{
				gameContext = (GameDataContext) ContextManager.Inst["gamedata"];
			}
			return gameContext;
		}
	}

    /// <summary>
    /// Consumes each listed Google Play product through Prime31, so a test account can buy it
    /// again.
    /// </summary>
    [Category("IAP Testing")]
	public void ForceConsumeAll()
    {
		Prime31.GoogleIAB.consumeProduct("permanent_crate_2x");
		Prime31.GoogleIAB.consumeProduct("permanent_mystery_chance");
        Prime31.GoogleIAB.consumeProduct("permanent_crate_tier2");
        Prime31.GoogleIAB.consumeProduct("permanent_crate_tier3");
        Prime31.GoogleIAB.consumeProduct("permanent_crate_tier4");
        Prime31.GoogleIAB.consumeProduct("mergetown_removeads");
    }
    
	#region Ads
    
    [Category("Ad Tests")]
	public void showBanner()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().ShowBanner();
	}

    [Category("Ad Tests")]
	public void hideBaner()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().HideBanner();
    }

    [Category("Ad Tests")]
	public void setBannerPositionTopCenter()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().SetBannerPosition(
			BrataRen.Framework.Services.Advertising.BannerPosition.TopCenter );
    }

    [Category("Ad Tests")]
	public void setBannerPositionBottomCenter()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().SetBannerPosition(
			BrataRen.Framework.Services.Advertising.BannerPosition.BottomCenter );
    }

    [Category("Ad Tests")]
	public void isBannerShown()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().IsBannerShown();
        Debug.Log("********** isBannerShown : " + BrataRen.CityMerge.CityMergeServices.GetAdManager().IsBannerShown());
    }

    [Category("Ad Tests")]
	public void prepareInterstitial()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().PrepareInterstitial();
    }

    [Category("Ad Tests")]
	public void showInterstitial()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().ShowInterstitial();
    }

    [Category("Ad Tests")]
	public void prepareRewarded()
	{
		BrataRen.CityMerge.CityMergeServices.GetAdManager().PrepareRewardedVideo();
    }

    [Category("Ad Tests")]
	public void showRewarded()
	{
		// Hands the 1000 soft currency cheat to the ad manager as the reward callback.
		BrataRen.CityMerge.CityMergeServices.GetAdManager().ShowRewardedVideo( Add1000SoftCurrency );
    }

    #endregion

    #region Game Cheats

    [Category("Game Cheats")]
	public void Add100SoftCurrency()
    {
		DataProvider.AddSoftCurrency(100.0, WorldType.First);
    }

    [Category("Game Cheats")]
	public void Add1000SoftCurrency()
    {
		DataProvider.AddSoftCurrency(1000.0, WorldType.First);
    }
    
    /// <summary>
    /// The Bucks methods add soft currency to WorldType.Second instead of WorldType.First.
    /// </summary>
    [Category("Game Cheats")]
	public void Add100BucksCurrency()
	{
		DataProvider.AddSoftCurrency(100.0, WorldType.Second);
	}
    
    [Category("Game Cheats")]
	public void Add1000BucksCurrency()
	{
		DataProvider.AddSoftCurrency(1000.0, WorldType.Second);
    }

    [Category("Game Cheats")]
	public void UnlockAllResidentialBuildings()
    {
		DataProvider.UnlockAllBuildingsOfType(BuildingType.Residential);
    }

    [Category("Game Cheats")]
	public void UnlockAllCommercialBuildings()
    {
		DataProvider.UnlockAllBuildingsOfType(BuildingType.Commercial);
    }

    [Category("Game Cheats")]
	public void UnlockAllParkBuildings()
    {
		DataProvider.UnlockAllBuildingsOfType(BuildingType.Park);
    }

    [Category("Game Cheats")]
	public void UnlockAllServiceBuildings()
    {
		DataProvider.UnlockAllBuildingsOfType(BuildingType.Service);
    }

    [Category("Game Cheats")]
	public void UnlockAllMonumentBuildings()
	{
		DataProvider.UnlockAllBuildingsOfType(BuildingType.Monument);
	}

	[Category("Unlock all the Buildings!")]
	public void UnlockAllTheBuildings()
	{
		DataProvider.UnlockAllBuildingsOfAllTypes();
	}

	/// <summary>
	/// Unlocks every building type, then credits 9,999,999 soft currency to the first world only.
	/// </summary>
	[Category("Unlock All And Cash")]
	public void UnlockAllAndGiveCash()
	{
		DataProvider.UnlockAllBuildingsOfAllTypes();
		DataProvider.AddSoftCurrency(9999999.0, WorldType.First);
	}

    [Category("Game Cheats")]
	public void AddALotOfSoftCurrency()
    {
		// The f suffix makes this a float literal, which is widened to double for AddSoftCurrency.
		DataProvider.AddSoftCurrency(100000000000000000000000000000000.0f, WorldType.First);
		DataProvider.AddSoftCurrency(100000000000000000000000000000000.0f, WorldType.Second);
    }

	[Category("Game Cheats")]
	public void Add_1_Exprience()
	{
		// Order matters: calling GainExperience through the property ensures dataProvider is set
		// before the field is read on the next line. The total read back from the player data
		// asset is then pushed to the context, and the first world's grid gets a chance to unlock
		// cells.
		DataProvider.GainExperience(1, WorldType.First);
		int exp = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.First);
		Context.SetCurrPlayerExperience(exp, WorldType.First);
		Main.GetGridController(WorldType.First).TryUnlockCells();
	}

	[Category("Game Cheats")]
	public void Add_10_Exprience()
	{
		DataProvider.GainExperience(10, WorldType.First);
		int exp = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.First);
		Context.SetCurrPlayerExperience(exp, WorldType.First);
		Main.GetGridController(WorldType.First).TryUnlockCells();
	}

	[Category("Game Cheats")]
	public void Add_100_Exprience()
	{
		DataProvider.GainExperience(100, WorldType.First);
		int exp = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.First);
		Context.SetCurrPlayerExperience(exp, WorldType.First);
		Main.GetGridController(WorldType.First).TryUnlockCells();
	}

	[Category("Game Cheats")]
	public void Add_1000_Exprience()
	{
		DataProvider.GainExperience(1000, WorldType.First);
		int exp = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.First);
		Context.SetCurrPlayerExperience(exp, WorldType.First);
		Main.GetGridController(WorldType.First).TryUnlockCells();
	}



	[Category("Game Cheats")]
	public void Add_1_Exprience_Second()
	{
		// Follows the same sequence as the first-world cheats, but every call targets
		// WorldType.Second.
		DataProvider.GainExperience(1, WorldType.Second);
		int exp = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.Second);
		Context.SetCurrPlayerExperience(exp, WorldType.Second);
		Main.GetGridController(WorldType.Second).TryUnlockCells();
	}

	[Category("Game Cheats")]
	public void Add_10_Exprience_Second()
	{
		DataProvider.GainExperience(10, WorldType.Second);
		int exp = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.Second);
		Context.SetCurrPlayerExperience(exp, WorldType.Second);
		Main.GetGridController(WorldType.Second).TryUnlockCells();
	}

	[Category("Game Cheats")]
	public void Add_100_Exprience_Second()
	{
		DataProvider.GainExperience(100, WorldType.Second);
		int exp = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.Second);
		Context.SetCurrPlayerExperience(exp, WorldType.Second);
		Main.GetGridController(WorldType.Second).TryUnlockCells();
	}

    [Category("Game Data")]
	public void ClearPlayerPrefs()
	{
		// Clearing goes through DataProvider; no context or grid is refreshed here.
		DataProvider.ClearPlayerData();
		Debug.Log("All the data in PlayerPrefs is cleared!");
	}

	/// <summary>
	/// Reads and writes the special-building spawn flag directly through DataProvider, so getting
	/// it reflects the stored value.
	/// </summary>
	[Category("Game Config")]
	public bool ToggleSpecialBuildings
	{
		get { return DataProvider.GetCanSpawnSpecialBuilding(); }
		set { DataProvider.SetCanSpawnSpecialBuilding(value); }
	}

	/// <summary>
	/// Jumps first-world experience to exactly the amount needed for the next level, writing it
	/// through SetExperience and into NewWorldData[0].Exp, then syncs the context and grid. At max
	/// level it does nothing, and the logged number is the level before the jump.
	/// </summary>
	[Category("Unlock next land tier")]
	public void UnlockNextLandTier()
	{
		if( !DataProvider.HasReachedMaxLevel(WorldType.First) )
		{
			int currentLvl = dataProvider.GetPlayerLevel(WorldType.First);
			int expForNextLvl = dataProvider.GetExperienceRequired(currentLvl + 1, WorldType.First);

			PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			playerData.SetExperience( expForNextLvl, WorldType.First );
			playerData.NewWorldData[0].Exp = expForNextLvl;

			Context.SetCurrPlayerExperience(expForNextLvl, WorldType.First);
			Main.GetGridController(WorldType.First).TryUnlockCells();
			Debug.Log(currentLvl);
		}
	}

    #endregion
}
