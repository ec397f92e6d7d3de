/*
 * Picks one premium model per UTC day for players without an active subscription, shows it as a
 * carousel banner and records it when a rewarded unlock arrives. Start and the resume handler
 * compare the stored release date with today's UTC midnight and draw a new model only on a later
 * day. Dates are kept in ObscuredPrefs, while the released and unlocked name lists are kept in
 * PlayerPrefs and cached in static lists shared by all instances. DisplayReleasedModel subscribes
 * the unlock handler, which stores the model and today's unlock date and raises OnModelUnlocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class PremiumModelUnlocker : MonoBehaviour
{
	[SerializeField]
	private Carousel _BannersCarousel3D;
	[SerializeField]
	private Carousel _BannersCarousel2D;
	[SerializeField]
	private Material _MaterialForPreviewDisplay;

	private Carousel BannersCarousel { get { return _BannersCarousel3D; } }

	private const string STRINGS_SEPARATOR = ";";
	private const string RELEASED_MODELS_LIST_KEY = "PremiumModelUnlocker_releasedModels";
	private const string UNLOCKED_MODELS_LIST_KEY = "PremiumModelUnlocker_unlockedModels";
	private const string MODEL_TO_RELEASE_KEY     = "PremiumModelUnlocker_modelToRelease";
	private const string RELEASE_DATE_KEY         = "PremiumModelUnlocker_releaseDate";
	private const string UNLOCK_DATE_KEY          = "PremiumModelUnlocker_unlockDate";

	public static event System.Action<string> OnModelUnlocked;

	/// <summary>
	/// Lazily loaded caches of the saved lists; once filled they are updated in place alongside
	/// each save, so reads never go back to PlayerPrefs.
	/// </summary>
	private static List<string> s_releasedModels;
	private static List<string> s_unlockedModels;
	private       bool          _started;
	/// <summary>
	/// -1 means no banner has been placed in the carousel yet.
	/// </summary>
	private       int           _carouselBannerID = -1;

	private List<VoxelImageScriptable> _cachedAllModels;
	
	private IEnumerator Start()
	{
		yield return null; // await Subscription came back from services

		if (VoxelPainterIAPs.GetSubscriptionState() != VoxelPainterIAPs.SubscriptionState.active)
		{
			DateTime currDayDate = GetCurrDayDate();

			// A release date that was never saved reads back as the minimum DateTime, so the first
			// run always draws a model.
			if (GetReleaseDate() < currDayDate)
			{
				DrawModelToRelease();		
			}

			// Runs even when no new model was drawn, so the banner for the current model is
			// recreated on every launch.
			DisplayReleasedModel();

			if (IsTodayModelUnlocked())
			{
				ChangeBannerTextsToUnlockedMode();
			}
		}

		// Registered whether or not the player is subscribed, and only after the banner setup
		// above.
		VoxelPainterIAPs.OnSubscriptionBoughtEvt += OnSubscriptionBought;
		_started = true;
	}

	// The static events would otherwise keep calling into this destroyed object.
	private void OnDestroy()
	{
		VoxelPainterIAPs.OnSubscriptionBoughtEvt -= OnSubscriptionBought;
		VoxelPaintingImage.OnPremiumModelUnlockedEvent -= OnPremiumModelUnlockedByRewarded;
	}

	private void OnApplicationPause(bool pause)
	{
		// Acts only after Start has finished, so a resume before the first frame cannot draw a
		// second model.
		if (!pause && _started && VoxelPainterIAPs.GetSubscriptionState() != VoxelPainterIAPs.SubscriptionState.active)
		{
			DateTime currDayDate = GetCurrDayDate();

			if (GetReleaseDate() < currDayDate)
			{
				// The old banner is removed first so that the new draw does not leave two banners
				// in the carousel.
				if (_carouselBannerID > -1)
				{
					BannersCarousel.RemoveBanner(_carouselBannerID);			
				}
				DrawModelToRelease();
				DisplayReleasedModel();
			}
		}
	}

	private void DisplayReleasedModel()
	{
		string releasedModel = GetModelToRelease();

		// Empty when nothing has been drawn yet or when the last draw found no eligible model and
		// cleared the key.
		if (string.IsNullOrEmpty(releasedModel))
		{
			return;
		}
		
		if (_cachedAllModels == null)
		{
			_cachedAllModels = UI.Instance.CategoryView.GetAllImages();
		}

		VoxelImageScriptable modelToRelease = null;
		// Linear search by ImageName; if no entry matches, null is passed on to the carousel.
		for (int i = _cachedAllModels.Count, j = 0; j < i; j++)
		{
			if (_cachedAllModels[j].ImageName == releasedModel)
			{
				modelToRelease = _cachedAllModels[j];
				break;
			}
		}

		_carouselBannerID = BannersCarousel.SetPremiumModelUnlockBanner(modelToRelease, _MaterialForPreviewDisplay);

		// Unlock handlers are wired only while today's model is still locked; removing before
		// adding keeps one subscription when this runs again after a resume.
		if (GetCurrDayDate() != GetUnlockDate())
		{
			BannersCarousel.OnPremiumModelUnlockedEvent -= OnPremiumModelUnlockedByRewarded;
			BannersCarousel.OnPremiumModelUnlockedEvent += OnPremiumModelUnlockedByRewarded;
			VoxelPaintingImage.OnPremiumModelUnlockedEvent -= OnPremiumModelUnlockedByRewarded;
			VoxelPaintingImage.OnPremiumModelUnlockedEvent += OnPremiumModelUnlockedByRewarded;
		}

		// Marks the model as released so that later draws exclude it.
		SetReleasedModel(releasedModel);
	}

	private void DrawModelToRelease()
	{
		List<string> allPremiumModels = GetPremiumModelsAvailableToRelease();

		if (allPremiumModels.Count == 0)
		{
			ResetModelToRelease();
			return;
		}

		// The int overload of Random.Range excludes the upper bound, so with 3 candidates the
		// index is 0, 1 or 2.
		string modelToRelease = allPremiumModels[UnityEngine.Random.Range(0, allPremiumModels.Count)];
		SetModelToRelease(modelToRelease);
		// Stamping today stops further draws until the next UTC day.
		SetReleaseDate(GetCurrDayDate());
	}

	private List<string> GetPremiumModelsAvailableToRelease()
	{
		var allStartedModels = SaveLoadManager.GetAllStartedMaps();

		// Every name in this combined list is excluded from the draw; only membership matters, not
		// the order of insertion.
		allStartedModels.InsertRange(0, GetAlreadyReleasedModels());
		
		List<string> calendarModels = new List<string>();
		if (CalendarContainer.Instance && CalendarContainer.Instance.Calendar)
		{
			List<CalendarPeriod> activeCalendars = CalendarContainer.Instance.Calendar.ActiveCalendars;

			for (int j = 0; j < activeCalendars.Count; j++)
			{
				List<VoxelImageScriptable> allSpecialOffers = activeCalendars[j].GetAllVoxelImagesList();

				for (int i = allSpecialOffers.Count, k = 0; k < i; k++)
				{
					calendarModels.Add(allSpecialOffers[k].ImageName);
				}
			}
		}

		allStartedModels.InsertRange(0, calendarModels);

		List<string> allPremiumModels = new List<string>();

		if (_cachedAllModels == null)
		{
			_cachedAllModels = UI.Instance.CategoryView.GetAllImages();
		}

		for (int i = _cachedAllModels.Count, j = 0; j < i; j++)
		{
			VoxelImageScriptable voxelModel = _cachedAllModels[j];

			// Eligible models are visible, buyable, not unlockable by ads and absent from the
			// exclusion list built above.
			if (!voxelModel.IsHidden && voxelModel.IsBuyable && !voxelModel.UnlockableByAds && !allStartedModels.Contains(voxelModel.name))
			{
				allPremiumModels.Add(voxelModel.ImageName);
			}
		}
		
		return allPremiumModels;
	}

	public static bool IsTodaysPremiumModelUnlocked()
	{
		return GetUnlockDate().Equals(GetCurrDayDate());
	}
	
	private static void SetUnlockDate(DateTime date)
	{
		SaveDateForKey(date, UNLOCK_DATE_KEY);
	}

	private static DateTime GetUnlockDate()
	{
		return GetDateForKey(UNLOCK_DATE_KEY);
	}

	private static void SetReleaseDate(DateTime date)
	{
		SaveDateForKey(date, RELEASE_DATE_KEY);
	}

	private static DateTime GetReleaseDate()
	{
		return GetDateForKey(RELEASE_DATE_KEY);
	}

	private static void ResetModelToRelease()
	{
		SetModelToRelease(String.Empty);
	}
	
	private static void SetModelToRelease(string modelName)
	{
		PlayerPrefs.SetString(MODEL_TO_RELEASE_KEY, modelName);
	}

	private static string GetModelToRelease()
	{
		return PlayerPrefs.GetString(MODEL_TO_RELEASE_KEY, String.Empty);
	}

	/// <summary>
	/// Returns a model that was released today, but not unlocked yet.
	/// Or String.Empty, if there are no such model
	/// </summary>
	public static string GetReleasedTodayNotUnlockedModel()
	{
		DateTime currDayDate = GetCurrDayDate();
		
		// Released today and not unlocked today; an unlock on an earlier day does not count.
		if (currDayDate.Equals(GetReleaseDate()) && !currDayDate.Equals(GetUnlockDate()))
		{
			return GetModelToRelease();
		}

		return String.Empty;
	}

	public static bool IsTodayModelUnlocked()
	{
		return GetCurrDayDate().Equals(GetUnlockDate());
	}

	private static List<string> GetAlreadyUnlockedModels()
	{
		if (s_unlockedModels == null)
		{
			s_unlockedModels = GetSavedStringsList(UNLOCKED_MODELS_LIST_KEY);
		}

		return s_unlockedModels;
	}

	public static bool IsModelUnlocked(string modelName)
	{
		if (s_unlockedModels == null)
		{
			// Called only for its side effect of filling s_unlockedModels.
			GetAlreadyUnlockedModels();
		}

		return s_unlockedModels.Contains(modelName);
	}
	
	private static void SetUnlockedModel(string modelName)
	{
		List<string> unlockedModels = GetAlreadyUnlockedModels();
		
		if (!unlockedModels.Contains(modelName))
		{
			unlockedModels.Add(modelName);
			s_unlockedModels = unlockedModels;
			SaveStringsList(UNLOCKED_MODELS_LIST_KEY, unlockedModels);
		}
	}

	private static List<string> GetAlreadyReleasedModels()
	{
		if (s_releasedModels == null)
		{
			s_releasedModels = GetSavedStringsList(RELEASED_MODELS_LIST_KEY);
		}

		return s_releasedModels;
	}
	
	public static bool IsModelReleased(string modelName)
	{
		if (s_releasedModels == null)
		{
			GetAlreadyReleasedModels();
		}

		return s_releasedModels.Contains(modelName);
	}

	private static void SetReleasedModel(string modelName)
	{
		var releasedModels = GetAlreadyReleasedModels();
		
		if (!releasedModels.Contains(modelName))
		{
			releasedModels.Add(modelName);
			s_releasedModels = releasedModels;
			SaveStringsList(RELEASED_MODELS_LIST_KEY, releasedModels);
		}
	}

	private void ChangeBannerTextsToUnlockedMode()
	{
		BannersCarousel.ChangeBannerTexts(
			_carouselBannerID,
			"COLOR ME!",
			"GO!"
		);
	}

	private void OnPremiumModelUnlockedByRewarded(string modelID)
	{
		// Records the model and today's UTC date, so IsTodayModelUnlocked stays true until the
		// next UTC midnight.
		Debug.Log("OnPremiumModelUnlockedByRewarded: " + modelID);
		
		SetUnlockedModel(modelID);
		SetUnlockDate(GetCurrDayDate());
		
		ChangeBannerTextsToUnlockedMode();

		if (OnModelUnlocked != null)
		{
			OnModelUnlocked(modelID);
		}
	}
	
	private void OnSubscriptionBought(PurchaseProduct product, IAPTransactionData transactionData, string shopOpenedSource, string shopOpenedModel = null)
	{
		// Unsubscribes itself, so the banner is removed once per instance.
		VoxelPainterIAPs.OnSubscriptionBoughtEvt -= OnSubscriptionBought;

		BannersCarousel.RemoveBanner(_carouselBannerID);
	}

	private static List<string> GetSavedStringsList(string key)
	{
		var modelsString = PlayerPrefs.GetString(key, string.Empty);
		
		if (modelsString == string.Empty)
		{
			return new List<string>();
		}

		// Names are split on ';' and blanks are dropped, so "a;;b" reads back as two entries and a
		// name containing ';' would come back split.
		return new List<string>(modelsString.Split(new []{STRINGS_SEPARATOR}, StringSplitOptions.RemoveEmptyEntries));
	}

	private static void SaveStringsList(string key, List<string> list)
	{
		var saveString = string.Join(STRINGS_SEPARATOR, list.ToArray());
		PlayerPrefs.SetString(key, saveString);
	}

	private static void SaveDateForKey(DateTime timeStamp, string key)
	{
		// ToBinary packs the ticks and Kind into one long, and Save writes it out immediately.
		ObscuredPrefs.SetString(key, timeStamp.ToBinary().ToString());
		ObscuredPrefs.Save();
	}

	private static DateTime GetDateForKey(string key)
	{
		string dateString = ObscuredPrefs.GetString(key, String.Empty);
		return String.IsNullOrEmpty(dateString)
			? default(DateTime)
			: DateTime.FromBinary(Int64.Parse(dateString));
	}

	private static DateTime GetCurrDayDate()
	{
		DateTime serverTime = DateTime.UtcNow;
		
		// Truncates to UTC midnight; at 23:30 UTC the result is still that day, so days roll over
		// at UTC midnight rather than at local midnight.
		return new DateTime(serverTime.Year, serverTime.Month, serverTime.Day, 0, 0, 0);
	}
}
