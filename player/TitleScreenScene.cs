// The title_screen scene: the persistent managers, the menu and its screens, as the editor's scene file would hold them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Scenes
{
    // The levels of the shipped data (GameDBCampaignLevel): the sandbox level is played from the sandbox screen.
    static readonly string[] s_sandboxLevels = { "LEVEL_SANDBOX" };
    static readonly string[] s_campaignLevels = { "LEVEL_TUTORIAL_01", "LEVEL_TUTORIAL_01a", "LEVEL_TUTORIAL_01b", "LEVEL_TUTORIAL_02", "LEVEL_TUTORIAL_03", "LEVEL_TUTORIAL_04", "LEVEL_CAMPAIGN_01", "LEVEL_CAMPAIGN_02", "LEVEL_CAMPAIGN_03", "LEVEL_CHALLENGE" };

    /// <summary>
    /// Builds the title_screen scene that Scenes.Start registers: the manager objects and the
    /// Canvas are roots, and every other object hangs under the Canvas, so `click` and `set` paths
    /// start with "Canvas/". Each field a controller reads is filled here with an object that
    /// carries only the components that controller looks up.
    /// </summary>
    static void BuildTitleScreen()
    {
        // These four managers get no parent, so each is a root object of its own, next to the
        // Canvas.
        Object("StreamingAssetManager", null, typeof(StreamingAssetManager));
        Object("UISoundManager", null, typeof(UISoundManager));
        Object("IconManager", null, typeof(IconManager));
        Object("PrefabManager", null, typeof(PrefabManager));
        // The mixer has no scene object: it is registered under this resource path.
        Resources.Register("AudioMixer/MasterMixer", new AudioMixer());

        GameObject canvas = Object("Canvas", null, typeof(Canvas), typeof(UIManager));
        // The UIManager's canvas list holds only this one canvas, which is the same object that
        // carries the UIManager.
        canvas.GetComponent<UIManager>().m_canvases = new List<GameObject> { canvas };
        TitleScreenController title = canvas.AddComponent<TitleScreenController>();
        title.m_errorText = Object("ErrorText", canvas, typeof(Text));
        // Passing true gives the button a child Text with no localization, for code that writes
        // the label at run time.
        title.m_hiresTexturesButton = Button("ButtonTextures", canvas, true);
        title.m_animTestButton = Button("ButtonAnimTest", canvas, text: "TITLE_ANIM_TEST");
        title.m_bugsButton = Button("ButtonBugs", canvas, text: "TITLE_REPORT_BUGS");
        title.m_translationsButton = Button("ButtonTranslations", canvas, text: "TITLE_TRANSLATIONS");

        // The menu buttons sit one level below the Canvas, so their paths look like
        // "Canvas/Menu/ButtonSandbox".
        GameObject menuObject = Object("Menu", canvas);
        TitleScreenMenuController menu = menuObject.AddComponent<TitleScreenMenuController>();
        menu.m_sandboxButton = Button("ButtonSandbox", menuObject, text: "MENU_SANDBOX");
        menu.m_campaignButton = Button("ButtonCampaign", menuObject, text: "MENU_CAMPAIGN");
        menu.m_loadButton = Button("ButtonLoad", menuObject, text: "LOAD_MAIN_MENU");
        menu.m_optionsButton = Button("ButtonOptions", menuObject, text: "MENU_OPTIONS");
        menu.m_creditsButton = Button("ButtonCredits", menuObject, text: "MENU_CREDITS");
        menu.m_quitButton = Button("ButtonQuit", menuObject, text: "MENU_QUIT");

        GameObject languages = Object("Languages", canvas, typeof(RectTransform));
        TitleScreenLanguagePanelController languagePanel = languages.AddComponent<TitleScreenLanguagePanelController>();
        // MakePrefab takes a factory rather than a built object. The template button has no
        // parent, and its child Text is left empty for each language's name.
        languagePanel.m_prefabButon = Engine.MakePrefab(() =>
        {
            GameObject button = Button("ButtonLanguage", null, true);
            button.AddComponent<HoverTooltipDelay>();
            return button;
        });
        languagePanel.m_tooltip = Object("LanguageTooltip", languages, typeof(TooltipText), typeof(Text));
        // The tooltip starts inactive, so `screen` leaves it out of its printout and Find cannot
        // reach it.
        languagePanel.m_tooltip.SetActive(false);

        // Each screen is stored both in a local, used when they are hidden at the end, and in the
        // menu's field.
        GameObject sandbox = menu.m_sandboxScreen = Object("SandboxScreen", canvas);
        TitleScreenSandboxController sandboxController = sandbox.AddComponent<TitleScreenSandboxController>();
        // Every screen has its own ButtonBack, and the different parents keep the paths distinct,
        // for example "Canvas/SandboxScreen/ButtonBack".
        sandboxController.m_backButton = Button("ButtonBack", sandbox, text: "BACK");
        sandboxController.m_configurationDeathButton = Checkbox("ToggleDeath", sandbox, "SANDBOX_DEATH");
        sandboxController.m_configurationAllUnlockedButton = Checkbox("ToggleAllUnlocked", sandbox, "SANDBOX_ALL_UNLOCKED");
        sandboxController.m_configurationFreeBuildingButton = Checkbox("ToggleFreeBuilding", sandbox, "SANDBOX_FREE_BUILDING");
        LevelButtons(sandbox, s_sandboxLevels);

        GameObject campaign = menu.m_campaignScreen = Object("CampaignScreen", canvas);
        campaign.AddComponent<TitleScreenCampaignController>().m_backButton = Button("ButtonBack", campaign, text: "BACK");
        // Both components sit on the same CampaignScreen object. The panel receives the level
        // buttons in the same order as s_campaignLevels.
        campaign.AddComponent<CampaignPanelController>().m_levelButtons = LevelButtons(campaign, s_campaignLevels);

        GameObject options = menu.m_optionsScreen = Object("OptionsScreen", canvas);
        TitleScreenOptionsController optionsScreen = options.AddComponent<TitleScreenOptionsController>();
        optionsScreen.m_backButton = Button("ButtonBack", options, text: "BACK");
        optionsScreen.m_buttonAllNotificationsLog = Button("ButtonAllNotificationsLog", options, text: "MENU_ALL_NOTIFICATIONS_TO_LOG");
        optionsScreen.m_buttonRestoreNotificationsToDefaults = Button("ButtonRestoreNotifications", options, text: "MENU_RESTORE_NOTIFICATIONS");
        OptionsController optionsList = Object("Options", options, typeof(RectTransform)).AddComponent<OptionsController>();
        optionsList.m_updateTextEveryFrame = true;
        optionsList.m_boolFlagPanel = Engine.MakePrefab(() =>
        {
            GameObject row = Object("BoolFlagRow", null, typeof(RectTransform));
            Object("Name", row, typeof(Text));
            // The flag row's button is labelled, so the row can show the flag's state as text.
            Button("Button", row, true);
            return row;
        });
        optionsList.m_sliderPanel = Engine.MakePrefab(() =>
        {
            GameObject row = Object("SliderRow", null, typeof(RectTransform));
            Object("Name", row, typeof(Text));
            GameObject gauge = Object("Gauge", row);
            gauge.AddComponent<GaugeController>().m_gaugePanel = Object("Bar", gauge, typeof(RectTransform));
            // The slider row's Button has no label, no InputField and no Dropdown. That makes it
            // the control that `set` clicks at a fraction of its width.
            Button("Button", row);
            return row;
        });

        GameObject load = menu.m_loadScreen = Object("LoadScreen", canvas);
        GameObject fileName = Object("LimitedTextField", load, typeof(InputField));
        // The field shows its text through this child Text. `set` writes field.text directly, and
        // only while the field is active, interactable and not read-only.
        fileName.GetComponent<InputField>().textComponent = Object("Text", fileName, typeof(Text)).GetComponent<Text>();
        Button("ButtonCancel", load, true);
        Button("ButtonOk", load, true);
        // The heading's Text is one level down, under its own HeadingPanel, so it cannot clash
        // with the field's child also named Text.
        Object("Text", Object("HeadingPanel", load), typeof(Text));
        // FileList sits in a Scroll object that carries a ScrollRect, giving the path
        // "Canvas/LoadScreen/Scroll/Files".
        FileList files = Object("Files", Object("Scroll", load, typeof(ScrollRect)), typeof(RectTransform)).AddComponent<FileList>();
        files.m_inputFileName = fileName;
        files.m_fileLabelPrefab = Engine.MakePrefab(() =>
        {
            // A file row is a clickable button with no label of its own. It shows the file's name
            // and date in two separate child Texts.
            GameObject row = Button("FileRow", null);
            Object("Name", row, typeof(Text));
            Object("Date", row, typeof(Text));
            return row;
        });

        GameObject credits = menu.m_creditsScreen = Object("CreditsScreen", canvas);
        CreditsController creditsController = credits.AddComponent<CreditsController>();
        creditsController.m_credits = Object("Credits", credits, typeof(Scrollbar));
        // The credits text is localized from the "CREDITS" id and sits inside the object that
        // carries the Scrollbar.
        LocalizedTextController creditsText = Object("Text", creditsController.m_credits, typeof(Text)).AddComponent<LocalizedTextController>();
        creditsText.m_textLocalizationID = "CREDITS";
        creditsText.m_automaticSwitch = true;
        creditsController.m_buttonBack = Button("ButtonBack", credits, text: "BACK");

        // The screens are hidden only after all their children are built. At start only the title
        // buttons, the menu and the language panel are active, and the menu shows each screen
        // through its own field.
        foreach (GameObject screen in new[] { sandbox, campaign, options, load, credits })
        {
            screen.SetActive(false);
        }
    }

    // A button, with a child Text where the code reads the button's label, or where a static label shows the string text.
    static GameObject Button(string name, GameObject parent, bool label = false, string text = null)
    {
        GameObject button = Object(name, parent, typeof(Button));
        // A child Text is made whenever a label is wanted or a text id is given. With label true
        // and no text id, the Text stays empty until code fills it.
        if (label || text != null)
        {
            GameObject shown = Object("Text", button, typeof(Text));
            if (text != null)
            {
                LocalizedTextController localized = shown.AddComponent<LocalizedTextController>();
                localized.m_textLocalizationID = text;
                localized.m_automaticSwitch = true;
            }
        }
        return button;
    }

    static GameObject Checkbox(string name, GameObject parent, string text)
    {
        // The checkbox's children come in order Text, Checked, Unchecked. TitleScreenCheckbox
        // receives the two icon objects.
        GameObject toggle = Button(name, parent, text: text);
        TitleScreenCheckbox checkbox = toggle.AddComponent<TitleScreenCheckbox>();
        checkbox.m_iconChecked = Object("Checked", toggle);
        checkbox.m_iconUnchecked = Object("Unchecked", toggle);
        return toggle;
    }

    // One button per level, named by its id: its label, description and finished star are filled from the data.
    static GameObject[] LevelButtons(GameObject screen, string[] levels)
    {
        var buttons = new List<GameObject>();
        foreach (string level in levels)
        {
            // The button is named by the level id, so a level is clicked by a path such as
            // "Canvas/CampaignScreen/LEVEL_CAMPAIGN_01". Its children are Text, Description and
            // Star.
            GameObject button = Button(level, screen, true);
            button.AddComponent<Image>();
            LevelButtonController controller = button.AddComponent<LevelButtonController>();
            controller.m_levelDatabaseID = level;
            controller.m_textDescription = Object("Description", button, typeof(Text));
            controller.m_starIcon = Object("Star", button);
            buttons.Add(button);
        }
        // The array keeps the order of the levels argument; for the sandbox screen the result is
        // not kept.
        return buttons.ToArray();
    }
}
