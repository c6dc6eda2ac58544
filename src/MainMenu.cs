/*
 * Runs the title menu. Awake loads language and localized text, loads saved data, prunes unused
 * avatar images, keeps one persistent Loader, signs in to Google Play Games and starts Unity IAP.
 * Start restores volumes, decides on the feedback prompt, turns finished goals into achievement
 * flags, reports unsent ones and saves. Button handlers switch panels and write settings to
 * PlayerPrefs. Purchases go from BuyProductID through the store to ProcessPurchase, which credits
 * saved data, and StartGame loads the next scene after a fixed wait.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.Audio;

public class MainMenu : MonoBehaviour, IStoreListener {

    public AudioSource sound;
	public AudioSource music;
	public AudioClip click, openClip;
	public GameObject mainPanel,infoPanel, feedPanel, clearPanel;
	public Text loadConsole;
	public Loader loader;
	public Animator anim;
	public XML xml;
	public Ads ads;
	[Header("Settings")]
	public GameObject settingsPanel;
	public AudioMixer sfxMixer, musicMixer;
	public Slider sfxSlider, musicSlider;
	public Dropdown langDrop;
	[Header("Shop")]
	public GameObject shopPanel;
	public Button noadsButton;
	public Text noadsCost, coins100Cost, coins300Cost, coins500Cost;
	public AudioClip getcoinSound;
	[Header("Help")]
	public GameObject helpPanel;
	public GameObject[] helpPages;
	public Text[] helpTexts;
	public Text helpPageCounter;
	int helpCounter;

    /// <summary>
    /// All Awake calls run before any Start in a loaded scene, so DescriptionLoader.Start finds the
    /// text table already filled here.
    /// </summary>
    void Awake() {
    
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// At this 30 fps cap, the 150-frame wait in Loading lasts about five seconds.
		Application.targetFrameRate = 30;

		Locale.Init();
		string jsonText = Resources.Load<TextAsset>("Langbase").text;
        DescriptionsData descriptionData = JsonUtility.FromJson<DescriptionsData>(jsonText);
        Locale.LoadLocalDescriptionData(descriptionData);

		// Dropdown index 0 is English and 1 is Russian; CloseSettings reads the same mapping back.
		switch(Locale.currentLanguage)
		{
			case Locale.Lang.EN: langDrop.value = 0; break;
			case Locale.Lang.RU: langDrop.value = 1; break;
			default: langDrop.value = 0; break;
		}
		
		// Saved data must be loaded before ClearOldAvatars runs, since it keeps only images named
		// by loaded robots. With no robot data, every png in the folder would be deleted.
		xml.Load();
		ClearOldAvatars();
		
		// FindGameObjectWithTag skips inactive objects, so a hit here is a Loader that survived an
		// earlier scene and is reused. Otherwise this scene's own Loader is switched on and kept
		// across loads.
		GameObject loaderObj = GameObject.FindGameObjectWithTag("Loader");
        if (loaderObj == null) {
			loader.gameObject.SetActive(true);
			DontDestroyOnLoad(loader.gameObject);
		}
		else loader = loaderObj.GetComponent<Loader>();
		
		// login to google play games
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
        GooglePlayGames.PlayGamesPlatform.Activate();
        Social.localUser.Authenticate((bool success) => { });
		
		// The store references are static, so once initialization succeeds, a reloaded menu does
		// not set purchasing up again.
		if (m_StoreController == null) {
            InitializePurchasing();
        }
        
    }

	void Start() {
		
		// A missing MusicVol key means the volumes were never saved, so defaults are written and
		// no prompt appears. The next launch creates Feedback as 0, and later launches show the
		// prompt while it stays 0. FeedbackYes and FeedbackNever set it to 1, and FeedbackNotNow
		// keeps it at 0.
		if (PlayerPrefs.HasKey("MusicVol")) {
			musicSlider.value = PlayerPrefs.GetFloat("MusicVol");
			sfxSlider.value = PlayerPrefs.GetFloat("SFXVol");

			if (PlayerPrefs.HasKey("Feedback")) {
				if (PlayerPrefs.GetInt("Feedback") == 0) feedPanel.SetActive(true);
			} else {
				PlayerPrefs.SetInt("Feedback", 0); PlayerPrefs.Save();
			}
		}
		else {
			musicSlider.value = 1;
			sfxSlider.value = 1;
			PlayerPrefs.SetFloat("MusicVol", 1);
			PlayerPrefs.SetFloat("SFXVol", 1);
			PlayerPrefs.Save();
		}

		// Achievement 1 needs the first four entries of all four base lists to be inactive. The
		// loop stops at the first active entry, leaving ach false.
		if (!xml.tbotxml.ach1complete) {
			bool ach = true;
			for (int i=0; i<4; i++) {
				// bot base 1
				if (xml.tbotxml.bases1[i].isActive) {
					ach = false;
					break;
				}
				// bot base 2
				if (xml.tbotxml.bases2[i].isActive) {
					ach = false;
					break;
				}
				// bot base 3
				if (xml.tbotxml.bases3[i].isActive) {
					ach = false;
					break;
				}
				// bot base 4
				if (xml.tbotxml.bases4[i].isActive) {
					ach = false;
					break;
				}
			}
			// achievement done
			if (ach == true) {
				xml.tbotxml.ach1complete = true;
			}
		}

		// Achievement 2 needs every champFight value at exactly 4, and achievement 3 needs every
		// champConstruct value at exactly 1.
		if (!xml.tbotxml.ach2complete) {
			if (xml.tbotxml.champFight1 == 4 && xml.tbotxml.champFight2 == 4 && xml.tbotxml.champFight3 == 4 && xml.tbotxml.champFight4 == 4) {
				xml.tbotxml.ach2complete = true;
			}
		}

		if (!xml.tbotxml.ach3complete) {
			if (xml.tbotxml.champConstruct1 == 1 && xml.tbotxml.champConstruct2 == 1 && xml.tbotxml.champConstruct3 == 1 && xml.tbotxml.champConstruct4 == 1) {
				xml.tbotxml.ach3complete = true;
			}
		}

		// Achievement 4 unlocks at 50 or more completed orders.
		if (!xml.tbotxml.ach4complete) {
			if (xml.tbotxml.ordersComplete >= 50) {
				xml.tbotxml.ach4complete = true;
			}
		}

		// Each completed but unreported achievement is sent at 100 percent. Its sent flag changes
		// only when the callback reports success, so a failed report is retried on a later launch.
		// Nothing in this method sets the completion flag for achievement 5.
		if (xml.tbotxml.ach1complete) {
			if (!xml.tbotxml.ach1sent) Social.ReportProgress("ACHIEVEMENT_ID_1", 100.0f, (bool success) => { if (success) xml.tbotxml.ach1sent = true; });
		}
		if (xml.tbotxml.ach2complete) {
			if (!xml.tbotxml.ach2sent) Social.ReportProgress("ACHIEVEMENT_ID_2", 100.0f, (bool success) => { if (success) xml.tbotxml.ach2sent = true; });
		}
		if (xml.tbotxml.ach3complete) {
			if (!xml.tbotxml.ach3sent) Social.ReportProgress("ACHIEVEMENT_ID_3", 100.0f, (bool success) => { if (success) xml.tbotxml.ach3sent = true; });
		}
		if (xml.tbotxml.ach4complete) {
			if (!xml.tbotxml.ach4sent) Social.ReportProgress("ACHIEVEMENT_ID_4", 100.0f, (bool success) => { if (success) xml.tbotxml.ach4sent = true; });
		}
		if (xml.tbotxml.ach5complete) {
			if (!xml.tbotxml.ach5sent) Social.ReportProgress("ACHIEVEMENT_ID_5", 100.0f, (bool success) => { if (success) xml.tbotxml.ach5sent = true; });
		}
		
		// The receipt check works only if store initialization has already completed; OpenShop
		// repeats the same check.
		if (!xml.tbotxml.noads)
			if (IsInitialized())
				if (m_StoreController.products.WithID(kProductIDNoAds).hasReceipt) xml.tbotxml.noads = true;
				
		// A single save writes the achievement and no-ads changes made above.
		xml.Save();		
	}

	// menu navigation
	public void OpenMenu() {
		sound.PlayOneShot(click);
		anim.SetTrigger("Open");
		sound.PlayOneShot(openClip);
	}

	public void VolumeMusic() {
		// Maps the 0 to 1 slider to decibels as 20·log10(v²), i.e. 40·log10(v). v=1 gives 0 dB and
		// v=0.5 about -12 dB. v=0 gives negative infinity, which is replaced by -80 dB, the
		// mixer's lower limit.
		float volume = 20 * Mathf.Log10(musicSlider.value * musicSlider.value);
		if (float.IsInfinity(volume)) volume = -80.0f;
		musicMixer.SetFloat("Vol", volume);
	}

	public void VolumeSFX() {
		// Uses the same curve as VolumeMusic, applied to the effects mixer.
		float volume = 20 * Mathf.Log10(sfxSlider.value * sfxSlider.value);
		if (float.IsInfinity(volume)) volume = -80.0f;
		sfxMixer.SetFloat("Vol", volume);
	}
	
	public void OpenSettings() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(false);
        settingsPanel.SetActive(true);
	}

	public void CloseSettings() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(true);
        settingsPanel.SetActive(false);
		// Only indices 0 and 1 map to a language. ReloadLang refreshes every DescriptionLoader at
		// once, and the Save below also stores both slider values.
		switch(langDrop.value)
		{
			case 0: 
				PlayerPrefs.SetString("Lang", "EN"); Locale.ReloadLang(Locale.Lang.EN);
			break;
			case 1:
				PlayerPrefs.SetString("Lang", "RU"); Locale.ReloadLang(Locale.Lang.RU);
			break;
		}
		
		PlayerPrefs.SetFloat("MusicVol", musicSlider.value);
		PlayerPrefs.SetFloat("SFXVol", sfxSlider.value);
		PlayerPrefs.Save();
	}
	
	public void OpenClearData() {
		sound.PlayOneShot(click);
		
		clearPanel.SetActive(true);
        settingsPanel.SetActive(false);
	}
		
	public void CloseClearData() {
		sound.PlayOneShot(click);
		
		clearPanel.SetActive(false);
        settingsPanel.SetActive(true);
	}
	
	public void ClearData() {
		
		// DeleteAll also removes the volume and feedback keys, so the next Start treats them as
		// never saved.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();

		xml.ReloadData();
		
		CloseClearData();
	}
			
	public void OpenInfo() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(false);
        infoPanel.SetActive(true);
	}

	public void CloseInfo() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(true);
        infoPanel.SetActive(false);
	}

	public void OpenHelp() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(false);
		
		// Help texts are rebuilt in the current language on every open, with some pages joining
		// two entries with a blank line. helpTexts needs at least 15 elements.
		helpTexts[0].text = Locale.GetDescription("tutorial1_9");
		helpTexts[1].text = Locale.GetDescription("tutorial1_3") + "\r\n\r\n" + Locale.GetDescription("tutorial1_4");
		helpTexts[2].text = Locale.GetDescription("tutorial1_5") + "\r\n\r\n" + Locale.GetDescription("tutorial1_6");
		helpTexts[3].text = Locale.GetDescription("tutorial1_7") + "\r\n\r\n" + Locale.GetDescription("tutorial1_8");
		helpTexts[4].text = Locale.GetDescription("tutorial1_10") + "\r\n\r\n" + Locale.GetDescription("tutorial1_14");
		helpTexts[5].text = Locale.GetDescription("tutorial1_15");
		
		helpTexts[6].text = Locale.GetDescription("tutorial2_2");
		helpTexts[7].text = Locale.GetDescription("tutorial2_3");
		helpTexts[8].text = Locale.GetDescription("tutorial2_4");
		helpTexts[9].text = Locale.GetDescription("tutorial2_5");
		helpTexts[10].text = Locale.GetDescription("tutorial2_6");
		
		helpTexts[11].text = Locale.GetDescription("tutorial3_2");
		helpTexts[12].text = Locale.GetDescription("tutorial3_3");
		helpTexts[13].text = Locale.GetDescription("tutorial3_4");
		helpTexts[14].text = Locale.GetDescription("tutorial3_5");
		
		// Help always reopens at page 1: all pages are hidden, the first is shown, and the counter
		// reads 1/N.
		helpCounter = 0;
		helpPageCounter.text = (helpCounter+1).ToString() + "/" + helpPages.Length;
		
		for (int i=0; i<helpPages.Length; i++) helpPages[i].SetActive(false);
		helpPages[0].SetActive(true);
		helpPanel.SetActive(true);
	}

	public void CloseHelp() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(true);
        helpPanel.SetActive(false);
	}

	public void HelpNext() {
		sound.PlayOneShot(click);
		// Stops at the last page. With 5 pages, helpCounter tops out at 4 and the counter shows
		// 5/5. The page hidden is the one before the new index.
		if (helpCounter < helpPages.Length-1) {
			helpCounter++;
			helpPageCounter.text = (helpCounter+1).ToString() + "/" + helpPages.Length;
			helpPages[helpCounter-1].SetActive(false);
			helpPages[helpCounter].SetActive(true);
		}
	}

	public void HelpPrev() {
		sound.PlayOneShot(click);
		// Mirrors HelpNext and stops at index 0.
		if (helpCounter > 0) {
			helpCounter--;
			helpPageCounter.text = (helpCounter+1).ToString() + "/" + helpPages.Length;
			helpPages[helpCounter+1].SetActive(false);
			helpPages[helpCounter].SetActive(true);
		}
	}

	// shop
	public void OpenShop() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(false);
		
		// Prices come from the store's localized metadata; without initialization the labels keep
		// their scene text.
		if (IsInitialized()) {
			noadsCost.text = m_StoreController.products.WithID(kProductIDNoAds).metadata.localizedPriceString;
			coins100Cost.text = m_StoreController.products.WithID(kProductIDCoins100).metadata.localizedPriceString;
			coins300Cost.text = m_StoreController.products.WithID(kProductIDCoins300).metadata.localizedPriceString;
			coins500Cost.text = m_StoreController.products.WithID(kProductIDCoins500).metadata.localizedPriceString;
		}
		
		// A stored no-ads flag disables the button. Otherwise a found receipt only sets the flag,
		// so the button is disabled on the next open.
		if (xml.tbotxml.noads) noadsButton.enabled = false;
		else if (IsInitialized()) if (m_StoreController.products.WithID(kProductIDNoAds).hasReceipt) xml.tbotxml.noads = true;
		
		shopPanel.SetActive(true);
	}

	public void CloseShop() {
		sound.PlayOneShot(click);
		mainPanel.SetActive(true);
		shopPanel.SetActive(false);
	}
	
	public void BuyNoAds() {
		sound.PlayOneShot(click);
		BuyProductID(kProductIDNoAds);
	}
	
	public void Buy100Coins() {
		sound.PlayOneShot(click);
		BuyProductID(kProductIDCoins100);
	}
	
	public void Buy300Coins() {
		sound.PlayOneShot(click);
		BuyProductID(kProductIDCoins300);
	}
	
	public void Buy500Coins() {
		sound.PlayOneShot(click);
		BuyProductID(kProductIDCoins500);
	}
	
	// achv
	public void OpenAchivs() {
		sound.PlayOneShot(click);
		Social.ShowAchievementsUI();
	}

	public void StartGame() {
		sound.PlayOneShot(click);
		
		// An ad is shown with probability about one half, never on a first run and never after
		// no-ads is owned.
		if (!xml.firstRun) if (!xml.tbotxml.noads) if (Random.value <= 0.5f) ads.ShowAds();
		
		loadConsole.text += Locale.GetDescription("loading").ToUpper()+"...";
		anim.SetTrigger("Loading");
		StartCoroutine("Loading");
	}

    /// <summary>
    /// Waits one frame, then picks Story on a first run and Garage otherwise. It loads the scene in
    /// the background with activation held back, waits 150 frames, and records the music position
    /// before letting the scene switch.
    /// </summary>
    IEnumerator Loading() {

        yield return new WaitForEndOfFrame();
        
		string level = string.Empty;

		if (xml.firstRun) level = "Story";
        else level = "Garage";


        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(level);
        asyncOperation.allowSceneActivation = false;

		for (int i=0; i<150; i++) yield return new WaitForEndOfFrame();

		// The track position is stored in the persistent Loader right before activation, so it
		// matches the moment of switching.
		loader.musicTime = music.time;

		asyncOperation.allowSceneActivation = true;
    }

	// links
	public void VK() {
		sound.PlayOneShot(click);
		Application.OpenURL("https://vk.com/galneriagame");
	}
	
	public void FeedbackYes() {
		sound.PlayOneShot(click);
		PlayerPrefs.SetInt("Feedback", 1);
		PlayerPrefs.Save();
		feedPanel.SetActive(false);
		Application.OpenURL("market://details?id=com.norravo.trashbot");
	}
	
	public void FeedbackNotNow() {
		sound.PlayOneShot(click);
		PlayerPrefs.SetInt("Feedback", 0);
		PlayerPrefs.Save();
		feedPanel.SetActive(false);
	}
	
	public void FeedbackNever() {
		sound.PlayOneShot(click);
		PlayerPrefs.SetInt("Feedback", 1);
		PlayerPrefs.Save();
		feedPanel.SetActive(false);
	}

	// exit from game
	public void Exit() {
		Application.Quit();
	}
	
	/// <summary>
	/// Deletes each .png whose name without the extension matches no avaFile, checking the saved
	/// robot list and the active robot. For example, bot3.png survives only if some robot has
	/// avaFile bot3.
	/// </summary>
	public void ClearOldAvatars() {
		// remove avatar files not used by any robot
		string path = string.Empty;
		// Android uses persistentDataPath and other platforms use the application data folder. The
		// trailing slash lets file names be appended directly.
		if (Application.platform == RuntimePlatform.Android) {
			// android
			path = Application.persistentDataPath + "/";
		} else {
			// other platforms
			path = Application.dataPath + "/";
		}

		DirectoryInfo dir = new DirectoryInfo(path);
		FileInfo[] info = dir.GetFiles("*.png");

		foreach (FileInfo f in info) {
			bool found = false;

			if (xml.tbotxml.myRobots != null) {
				for (int i=0; i<xml.tbotxml.myRobots.Count; i++) {
					if (xml.tbotxml.myRobots[i].avaFile == f.Name.Replace(".png", string.Empty)) {
						found = true;
					}
				}
			}

			if (xml.tbotxml.activeRobot != null) {
				if (xml.tbotxml.activeRobot.avaFile == f.Name.Replace(".png", string.Empty)) {
					found = true;
				}
			}

			if (!found) {
				// remove old
				File.Delete(path + f.Name);
			}

		}

	}


	/*-----------------------------------------
	In-App purchase
	---------------------------------------*/

    private static string kProductIDNoAds = "trashbot.noads";
    private static string kProductIDCoins100 = "trashbot.coins100";
    private static string kProductIDCoins300 = "trashbot.coins300";
    private static string kProductIDCoins500 = "trashbot.coins500";
	private static string kProductNameGooglePlayConsumable =    "com.unity3d.test.services.purchasing.consumable";
    private static string kProductNameGooglePlayNonConsumable = "com.unity3d.test.services.purchasing.nonconsumable";

    /// <summary>
    /// These are static so they outlive this component and are shared by every MainMenu. Both must
    /// be set before any store call, which IsInitialized checks.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	/// <summary>
	/// Registers one non-consumable no-ads product and three consumable coin packs. Initialization
	/// is asynchronous, and only OnInitialized makes IsInitialized true.
	/// </summary>
	public void InitializePurchasing() {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }
		
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		builder.Configure<IGooglePlayConfiguration>().SetPublicKey("GOOGLE_PLAY_PUBLIC_KEY");

        builder.AddProduct(kProductIDNoAds, ProductType.NonConsumable);
        builder.AddProduct(kProductIDCoins100, ProductType.Consumable);
		builder.AddProduct(kProductIDCoins300, ProductType.Consumable);
		builder.AddProduct(kProductIDCoins500, ProductType.Consumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

	/// <summary>
	/// Does nothing when purchasing is not ready or the product is missing or unavailable. Any
	/// exception is caught with no effect, so a tap can pass without feedback.
	/// </summary>
	void BuyProductID(string productId) {
        try
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
            }
        }
        catch (System.Exception)
        {
        }
    }
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    /// <summary>
    /// Reloads saved data before changing it, so the credit applies to the latest stored state,
    /// then saves at once. For example, 250 coins plus the 300 pack gives 550. Unknown product IDs
    /// change nothing.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (string.Equals(args.purchasedProduct.definition.id, kProductIDNoAds, System.StringComparison.Ordinal))
        {
            xml.Load();
			xml.tbotxml.noads = true;
			xml.Save();
        }
        else if (string.Equals(args.purchasedProduct.definition.id, kProductIDCoins100, System.StringComparison.Ordinal))
        {
            xml.Load();
			xml.tbotxml.coins += 100;
			xml.Save();
			sound.PlayOneShot(getcoinSound);
        }
		else if (string.Equals(args.purchasedProduct.definition.id, kProductIDCoins300, System.StringComparison.Ordinal))
        {
			xml.Load();
			xml.tbotxml.coins += 300;
			xml.Save();
			sound.PlayOneShot(getcoinSound);
        }
		else if (string.Equals(args.purchasedProduct.definition.id, kProductIDCoins500, System.StringComparison.Ordinal))
        {
			xml.Load();
			xml.tbotxml.coins += 500;
			xml.Save();
			sound.PlayOneShot(getcoinSound);
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
    }
}
