// The game's scenes, composed in code as Unity's scene files would hold them: objects, components, their serialized
// values and references, prefabs as asset templates, and button wiring. The game's assets (cards, reward pool,
// traits, localization, GameConfig volumes) are read from src/Data into the real types; art and sound are blank
// placeholders. Asset references can't live in JSON, so the data files name cards by id and this loader resolves them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Core;
using Core.Audio;
using Core.Camera;
using Core.Data;
using Core.Localization;
using Core.Pooling;
using Core.UI;
using Esper.Freeloader;
using Esper.Freeloader.Examples;
using Examples;
using Gameplay.Cards;
using Gameplay.Combat;
using Gameplay.Core;
using Gameplay.Genome;
using Ilumisoft.GraphicsControl;
using Template.UI;
using TMPro;
using UI;
using UI.Audio;
using UI.Combat;
using UI.Localization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;
using UnityEngine.Video;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Register loads the assets and then hands each scene builder to Host.Scene under its scene
    /// name. The builders take their shared assets from the static fields below.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The data files are read from a Data folder beside the program's base directory.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>The assets (prefabs, clips, ScriptableObjects) by name, for commands that name one.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        /// <summary>
        /// Filled once by LoadAssets and reused by the builders, so every load of a scene gets the
        /// same asset objects.
        /// </summary>
        private static List<CardData> _startingDeck;
        private static CardRewardPool _rewardPool;
        private static List<GeneTraitSO> _traits;
        private static GameConfig _config;
        private static AudioMixer _mixer;
        private static CardUI _cardPrefab;
        private static TraitCardUI _traitCardPrefab;

        /// <summary>
        /// LoadAssets must run before any builder, because Boot and Game read the fields it fills.
        /// </summary>
        public static void Register()
        {
            LoadAssets();
            Host.Scene("Boot", Boot);
            Host.Scene("Splash", Splash);
            Host.Scene("MainMenu", MainMenu);
            Host.Scene("Game", Game);
            Host.Scene("FreeloaderDemo", FreeloaderDemo);
            Host.Scene("SceneToLoad", SceneToLoad);
        }

        /// <summary>A path "Root/Child" or a name; card:N is the Nth card in the hand, trait:N the Nth draft card.</summary>
        public static GameObject Find(string path)
        {
            // "card:2" splits into ["card","2"] with n = 2. The prefix "card" selects
            // HandContainer, and any other prefix selects DraftCards.
            var parts = path.Split(':');
            if (parts.Length == 2 && int.TryParse(parts[1], out int n))
            {
                var container = Host.Find(parts[0] == "card" ? "HandContainer" : "DraftCards", false);
                // Only active children count, in sibling order, so a hidden card does not shift
                // the numbers. A missing container gives an empty list.
                var items = container == null ? new List<GameObject>() : Enumerable.Range(0, container.transform.childCount)
                    .Select(i => container.transform.GetChild(i).gameObject).Where(g => g && g.activeInHierarchy).ToList();
                // One-based: with three active cards, card:1 is the first, and card:0 or card:4
                // gives null.
                return n >= 1 && n <= items.Count ? items[n - 1] : null;
            }
            // Everything without a numeric suffix after a single colon is passed through as a path
            // or name.
            return Host.Find(path, false);
        }

        // ------------------------------------------------------------------ assets

        private static void LoadAssets()
        {
            // Cleared so that a second call rebuilds the registry instead of mixing old and new
            // assets.
            Assets.Clear();
            var cards = new Dictionary<string, CardData>();
            // Each entry in "cards" overwrites the fields of a fresh CardData, and its id then
            // becomes the asset name.
            var cardsJson = JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "Cards.json")));
            foreach (var node in cardsJson["cards"].AsArray())
            {
                var card = ScriptableObject.CreateInstance<CardData>();
                JsonUtility.FromJsonOverwrite(node.ToJsonString(), card);
                Asset(card, null, card.id);
                // Every card gets a blank sprite, registered as id + "_art", e.g. "strike_art" for
                // a card with id "strike".
                card.cardArt = Asset(new Sprite(), null, card.id + "_art");
                // With duplicate ids, the later card replaces the earlier one in both the local
                // map and Assets.
                cards[card.id] = card;
            }
            // Ids are resolved through the map: an unknown id throws KeyNotFoundException and
            // stops the load, while a repeated id puts the same CardData in the deck twice.
            _startingDeck = cardsJson["startingDeck"].AsArray().Select(id => cards[(string)id]).ToList();

            var poolJson = JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "RewardPool.json")));
            _rewardPool = Asset(ScriptableObject.CreateInstance<CardRewardPool>(), null, "RewardPool");
            // Each reward tier is resolved the same way as the starting deck, so its lists hold
            // the same CardData objects as the deck.
            List<CardData> Tier(string tier) => poolJson[tier].AsArray().Select(id => cards[(string)id]).ToList();
            (_rewardPool.commonCards, _rewardPool.uncommonCards, _rewardPool.rareCards) =
                (Tier("commonCards"), Tier("uncommonCards"), Tier("rareCards"));

            _traits = new List<GeneTraitSO>();
            foreach (var node in JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "Traits.json")))["traits"].AsArray())
            {
                var trait = ScriptableObject.CreateInstance<GeneTraitSO>();
                JsonUtility.FromJsonOverwrite(node.ToJsonString(), trait);
                // Traits are registered under their Id, and their icons under Id + "_icon".
                Asset(trait, null, trait.Id);
                trait.TraitIcon = Asset(new Sprite(), null, trait.Id + "_icon");
                _traits.Add(trait);
            }

            // The JSON overwrite runs first and the clips are assigned after it, so the
            // placeholder clips take precedence.
            _config = Asset(ScriptableObject.CreateInstance<GameConfig>(),
                File.ReadAllText(Path.Combine(DataFolder, "GameConfig.json")), "GameConfig");
            // A clip's length becomes 44100 samples per second, e.g. 0.1 s gives 4410 samples and
            // 2 s gives 88200.
            _config.uiClickSound = Clip("ui_click", 0.1f);
            _config.victorySound = Clip("victory", 2f);
            _config.defeatSound = Clip("defeat", 2f);
            _config.mainMenuMusic = Clip("main_menu_music", 60f);
            _mixer = Asset(new AudioMixer(), null, "MainMixer");
            // The card prefabs register themselves in Assets under "Card" and "TraitCard".
            _cardPrefab = CardPrefab();
            _traitCardPrefab = TraitCardPrefab();
            // The impact prefab is registered here, because ImpactPrefab does not store it itself.
            Assets["ImpactVFX"] = ImpactPrefab();
        }

        /// <summary>
        /// Applies the optional JSON, then the optional new name, then stores the asset under its
        /// final name. A later asset with the same name replaces the earlier one. With name null,
        /// the asset keeps the name it already had, as Clip relies on.
        /// </summary>
        private static T Asset<T>(T asset, string json, string name = null) where T : Object
        {
            if (json != null) JsonUtility.FromJsonOverwrite(json, asset);
            if (name != null) asset.name = name;
            Assets[asset.name] = asset;
            return asset;
        }

        /// <summary>A silent clip with a length: the sound placeholder.</summary>
        private static AudioClip Clip(string name, float seconds) =>
            Asset(AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false), null);

        // ------------------------------------------------------------------ scenes

        private static void Boot()
        {
            // Every manager here is made with Kept, so it stays through later scene loads; only
            // the Bootstrapper made at the end does not.
            Kept("SaveManager").AddComponent<SaveManager>();
            var audio = Kept("AudioManager").AddComponent<AudioManager>();
            // Each group becomes a private field name, e.g. "Music" gives "_musicGroup" and "SFX"
            // gives "_sfxGroup".
            foreach (var group in new[] { "Music", "SFX", "UI", "Ambience" })
                Host.Set(audio, $"_{(group == "SFX" ? "sfx" : group.ToLowerInvariant())}Group", new AudioMixerGroup { name = group });
            Kept("SceneLoader").AddComponent<SceneLoader>();
            var loading = Kept("LoadingScreen");
            var loadingPanel = Child(loading, "LoadingPanel");
            Text(loadingPanel, "Label", "Loading...");
            Set(loading.AddComponent<LoadingScreen>(), ("_panel", loadingPanel));

            var uiManager = Kept("UIManager").AddComponent<UIManager>();
            var settings = Child(uiManager.gameObject, "SettingsScreen");
            Set(settings.AddComponent<UIScreen>(), ("_canvasGroup", settings.AddComponent<CanvasGroup>()));
            Text(settings, "Title", "Settings");
            var switcher = settings.AddComponent<LanguageSwitcherExample>();
            Set(switcher, ("_englishButton", ButtonObject(settings, "EnglishButton", "English")),
                ("_russianButton", ButtonObject(settings, "RussianButton", "Русский")));
            // The Back button's onClick calls UIManager.ProcessBackPressed. The two language
            // buttons above are made without a target, so none is wired here.
            ButtonObject(settings, "BackButton", "Back", uiManager, nameof(UIManager.ProcessBackPressed));

            Set(Kept("UnifiedUIController").AddComponent<UnifiedUIController>(), ("_settingsScreen", settings.GetComponent<UIScreen>()));
            // RunManager gets the _startingDeck list object itself, plus a fresh MapConfig
            // registered as "MapConfig".
            Set(Kept("RunManager").AddComponent<RunManager>(), ("_startingDeck", _startingDeck),
                ("_mapConfig", Asset(ScriptableObject.CreateInstance<Map.MapConfig>(), null, "MapConfig")));
            var localization = Kept("LocalizationManager").AddComponent<LocalizationManager>();
            // The LocalizationManager's serialized fields are filled straight from
            // Localization.json.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(DataFolder, "Localization.json")), localization);
            Set(Kept("GenomeManager").AddComponent<GenomeManager>(), ("_traitPool", _traits));
            Kept("PoolManager").AddComponent<PoolManager>();

            var graphics = Kept("GraphicSettings");
            Set(graphics.AddComponent<GraphicsPersistenceFixer>(), ("_manager", graphics.AddComponent<GraphicSettingsManager>()));
            var mixerBoot = Kept("AudioMixerBootstrapper").AddComponent<AudioMixerBootstrapper>();
            Set(mixerBoot, ("_mixer", _mixer));
            // JsonUtility only overwrites the fields the JSON names, so _mixer, set just above,
            // keeps its value while _parameters is filled.
            JsonUtility.FromJsonOverwrite(
                "{\"_parameters\":[{\"mixerExposedName\":\"MusicVolume\",\"playerPrefsKey\":\"SavedMusicVol\",\"defaultValue\":0.8}," +
                "{\"mixerExposedName\":\"SFXVolume\",\"playerPrefsKey\":\"SavedSFXVol\",\"defaultValue\":1.0}]}", mixerBoot);
            // The two arrays pair by index: UIVolume with SavedUIVol, AmbienceVolume with
            // SavedAmbienceVol.
            Set(Kept("GlobalAudioInitializer").AddComponent<GlobalAudioInitializer>(), ("_mixer", _mixer),
                ("_exposedParameterNames", new[] { "UIVolume", "AmbienceVolume" }),
                ("_playerPrefsKeys", new[] { "SavedUIVol", "SavedAmbienceVol" }));
            Kept("AudioPersistenceFixer").AddComponent<AudioPersistenceFixer>();

            // Not kept, so this object is dropped when the next scene, "Splash", loads.
            Set(new GameObject("Bootstrapper").AddComponent<Bootstrapper>(), ("_nextSceneName", "Splash"));
        }

        private static void Splash()
        {
            var go = new GameObject("SplashScreen");
            var video = go.AddComponent<VideoPlayer>();
            video.clip = Asset(VideoClip.Create("intro", 3.0), null);
            // Gets a 3-second placeholder video and names "MainMenu" as the scene that follows.
            Set(go.AddComponent<SplashScreenController>(), ("_videoPlayer", video), ("_nextSceneName", "MainMenu"));
        }

        private static void MainMenu()
        {
            var go = new GameObject("MainMenu");
            var document = go.AddComponent<UIDocument>();
            document.visualTreeAsset = VisualTreeAsset.FromFile(Path.Combine(DataFolder, "UI", "MainMenu.uxml"));
            var panel = ScriptableObject.CreateInstance<PanelSettings>();
            panel.name = "MainMenuPanelSettings";
            document.panelSettings = panel;
            // Takes an existing MainMenuController if the object already has one, otherwise adds
            // one, and gives it the document.
            Set(go.GetComponent<MainMenuController>() ?? go.AddComponent<MainMenuController>(), ("_uiDocument", document));
            go.AddComponent<UIClickDebugger>();
            var debugger = new GameObject("AudioDebugger").AddComponent<AudioDebugger>();
            debugger.TestSFX = Clip("test_sfx", 0.5f);
            debugger.TestMusic = Clip("test_music", 30f);
        }

        private static void Game()
        {
            new GameObject("GameFlowManager").AddComponent<GameFlowManager>();
            // A copy, so changes DeckManager makes to its list leave _startingDeck, which
            // RunManager also holds, untouched.
            Set(new GameObject("DeckManager").AddComponent<DeckManager>(), ("_debugStartingDeck", new List<CardData>(_startingDeck)));
            Set(new GameObject("TurnManager").AddComponent<TurnManager>(), ("_rewardPool", _rewardPool));
            new GameObject("ComboManager").AddComponent<ComboManager>();

            var rig = new GameObject("CameraRig");
            Child(rig, "Main Camera").AddComponent<UnityEngine.Camera>();
            rig.AddComponent<CameraManager>();

            var enemies = new GameObject("Enemies");
            // The arguments are HP, attack, block, heal and x. The Slime sits 200 left of centre
            // with 18 HP, and the Cultist 200 right with 24 HP.
            Enemy(enemies, "Slime", 18, 5, 4, 3, -200f);
            Enemy(enemies, "Cultist", 24, 7, 5, 4, 200f);

            // A RectTransform root, so the RectTransform children made by Child sit under a rect.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            Set(canvas.AddComponent<UIButtonSoundManager>(), ("_config", _config));
            var hud = Child(canvas, "HUD");
            Set(hud.AddComponent<GameHUDController>(), ("_config", _config), ("_scoreText", Text(hud, "Score", "0")),
                ("_levelText", Text(hud, "Level", "1")), ("_victoryPanel", ResultPanel(hud, "VictoryPanel", "Victory!")),
                ("_gameOverPanel", ResultPanel(hud, "GameOverPanel", "Game Over")), ("_canvasGroup", hud.AddComponent<CanvasGroup>()));

            var pause = Child(canvas, "PauseMenu");
            var settingsController = pause.AddComponent<GameSettingsController>();
            ButtonObject(pause, "PauseButton", "Pause", settingsController, nameof(GameSettingsController.PauseGame));
            ButtonObject(pause, "ResumeButton", "Resume", settingsController, nameof(GameSettingsController.ResumeGame));
            ButtonObject(pause, "PauseToggle", "Pause/Resume", settingsController, nameof(GameSettingsController.TogglePause));
            ButtonObject(pause, "MenuButton", "Menu", settingsController, nameof(GameSettingsController.ReturnToMainMenu));

            var hand = Child(canvas, "Hand");
            // HandContainer is also the container that Scenes.Find reads for card:N.
            Set(hand.AddComponent<HandUIController>(), ("_cardPrefab", _cardPrefab),
                ("_handContainer", (RectTransform)Child(hand, "HandContainer").transform));

            var draft = Child(canvas, "DraftPanel");
            // DraftCards is also the container that Scenes.Find reads for trait:N.
            Set(draft.AddComponent<GenomeDraftPanel>(), ("_cardPrefab", _traitCardPrefab),
                ("_cardsContainer", Child(draft, "DraftCards").transform), ("_mainCanvasGroup", draft.AddComponent<CanvasGroup>()));
            // The trait cards are made when the draft opens: the pointer entering the panel wires their click sound.
            var draftSound = Set(draft.AddComponent<UIButtonSoundManager>(), ("_config", _config));
            Trigger(draft, EventTriggerType.PointerEnter, draftSound, nameof(UIButtonSoundManager.RefreshButtons));

            var hover = Child(canvas, "HoverHint");
            var image = hover.AddComponent<Image>();
            var effect = hover.AddComponent<UIHoverEffect>();
            // The hover effect works on the Image added to this same object.
            Set(effect, ("_targetImage", image));
            Text(hover, "Label", "Hover me");
            // Pointer enter and exit go to the two state methods, so the hover and exit commands
            // on "HoverHint" toggle the effect.
            Trigger(hover, EventTriggerType.PointerEnter, effect, nameof(UIHoverEffect.SetHoverState));
            Trigger(hover, EventTriggerType.PointerExit, effect, nameof(UIHoverEffect.SetNormalState));
        }

        private static void FreeloaderDemo()
        {
            new GameObject("Demo").AddComponent<Demo>();
            Text(new GameObject("Canvas", typeof(RectTransform)), "Label", "Freeloader demo: loading SceneToLoad in 2 s");
        }

        /// <summary>
        /// Holds only a label, which shows that the load reached this scene.
        /// </summary>
        private static void SceneToLoad() =>
            Text(new GameObject("Canvas", typeof(RectTransform)), "Label", "SceneToLoad is loaded");

        // ------------------------------------------------------------------ pieces

        private static void Enemy(GameObject parent, string name, int hp, int attack, int block, int heal, float x)
        {
            var go = Child(parent, name);
            // Placed at y 200 in the parent's local space, at the given x.
            go.transform.localPosition = new Vector3(x, 200f, 0f);
            Set(go.AddComponent<EnemyEntity>(), ("_maxHP", hp), ("_attackDamage", attack), ("_blockAmount", block),
                ("_healAmount", heal), ("_statusText", Text(go, "Status")),
                ("_previewHighlight", Marker(go, "TargetHighlight")), ("_lethalHighlight", Marker(go, "LethalMark")));
        }

        /// <summary>
        /// Made inactive, labelled "LETHAL" for LethalMark and "TARGET" otherwise.
        /// EnemyEntity.SetPreview switches it on.
        /// </summary>
        private static GameObject Marker(GameObject parent, string name)
        {
            var marker = Child(parent, name);
            Text(marker, "Label", name == "LethalMark" ? "LETHAL" : "TARGET");
            marker.SetActive(false);
            return marker;
        }

        /// <summary>
        /// GameResultUI sits on the panel while its buttons sit in the child Window. The animator
        /// gets the panel's CanvasGroup and the Window transform.
        /// </summary>
        private static GameObject ResultPanel(GameObject parent, string name, string title)
        {
            var panel = Child(parent, name);
            var result = panel.AddComponent<GameResultUI>();
            var window = Child(panel, "Window");
            Text(window, "Title", title);
            ButtonObject(window, "RestartButton", "Restart", result, nameof(GameResultUI.RestartGame));
            ButtonObject(window, "MenuButton", "Menu", result, nameof(GameResultUI.ReturnToMenu));
            Set(panel.AddComponent<EndGamePanelAnimator>(), ("_mainGroup", panel.AddComponent<CanvasGroup>()), ("_windowCard", window.transform));
            return panel;
        }

        private static CardUI CardPrefab()
        {
            var card = Host.Prefab("Card", true);
            var visuals = Child(card, "Visuals");
            var ui = card.AddComponent<CardUI>();
            Set(ui, ("_nameText", Text(visuals, "Name")), ("_descriptionText", Text(visuals, "Description")),
                ("_costText", Text(visuals, "Cost")), ("_valueText", Text(visuals, "Value")),
                ("_artImage", Child(visuals, "Art").AddComponent<Image>()), ("_visualsRoot", (RectTransform)visuals.transform),
                ("_canvasGroup", card.AddComponent<CanvasGroup>()), ("_canvas", card.AddComponent<Canvas>()));
            // Stored in Assets by hand, since the prefab is not made through Asset. The CardUI is
            // returned for HandUIController's prefab field.
            Assets["Card"] = card;
            return ui;
        }

        private static TraitCardUI TraitCardPrefab()
        {
            var card = Host.Prefab("TraitCard", true);
            var ui = card.AddComponent<TraitCardUI>();
            // Text adds the TextMeshProUGUI first, so LocalizedText finds the component it
            // requires.
            LocalizedText Localized(string name) { var text = Text(card, name); return text.gameObject.AddComponent<LocalizedText>(); }
            Set(ui, ("_iconImage", Child(card, "Icon").AddComponent<Image>()), ("_nameText", Localized("Name")),
                ("_descText", Localized("Description")), ("_selectButton", card.AddComponent<Button>()),
                ("_canvasGroup", card.AddComponent<CanvasGroup>()));
            card.AddComponent<Image>();
            // The strings "true" and "false" go to Host.Wire as the argument of OnHover for enter
            // and exit.
            Trigger(card, EventTriggerType.PointerEnter, ui, nameof(TraitCardUI.OnHover), "true");
            Trigger(card, EventTriggerType.PointerExit, ui, nameof(TraitCardUI.OnHover), "false");
            Assets["TraitCard"] = card;
            return ui;
        }

        private static GameObject ImpactPrefab()
        {
            var vfx = Host.Prefab("ImpactVFX");
            Set(vfx.AddComponent<Gameplay.VFX.VFXImpact>(), ("_shakeCamera", true));
            var particles = vfx.AddComponent<ParticleSystem>();
            var main = particles.main;
            main.duration = 0.5f;
            main.startLifetime = 0.3f;
            // The impact object is given a one-second lifetime, longer than its 0.5 s particle
            // duration.
            Set(vfx.AddComponent<AutoDespawn>(), ("_lifetime", 1f));
            return vfx;
        }

        private static GameObject Kept(string name)
        {
            var go = new GameObject(name);
            // DontDestroyOnLoad keeps the object alive across scene loads.
            Object.DontDestroyOnLoad(go);
            return go;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays false keeps the local position, e.g. the enemy x of ±200,
            // relative to the parent.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static TextMeshProUGUI Text(GameObject parent, string name, string text = "")
        {
            var label = Child(parent, name).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        private static Button ButtonObject(GameObject parent, string name, string label, Object target = null, string method = null)
        {
            var go = Child(parent, name);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            Text(go, "Label", label);
            // The button is wired only when a target is given; otherwise onClick stays empty.
            if (target != null) Host.Wire(button.onClick, target, method);
            return button;
        }

        private static void Trigger(GameObject go, EventTriggerType type, Object target, string method, string argument = null)
        {
            // One EventTrigger per object, so the enter and exit entries of an object share a
            // single trigger.
            var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
            var entry = new EventTrigger.Entry { eventID = type };
            Host.Wire(entry.callback, target, method, argument);
            trigger.triggers.Add(entry);
        }

        private static T Set<T>(T component, params (string field, object value)[] fields) where T : Component
        {
            // Fields are set by name through Host.Set, and the component is returned so a call can
            // be chained, as with draftSound.
            foreach (var (field, value) in fields) Host.Set(component, field, value);
            return component;
        }
    }
}
