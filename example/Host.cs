// The example host: stands in for the game starting up. It builds a small world from the game's
// stand-ins (stubs/), loads the plug-in as BepInEx would (a GameObject, AddComponent) and runs
// commands, one a line, from standard input or the file given: key KEY, click TEXT [N],
// type N TEXT, slide N VALUE, wait SECONDS, hurt N, frame, state. Lines starting with # are skipped.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using HarmonyLib;
using Rewired;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Owns one whole example game. The constructor clears what a previous Host left, adds the
    /// plug-in, and then Build fills the catalogs and spawns the world. After that, Do runs one
    /// command line at a time against that world and returns the text to print.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// me is the player named Host, whose network user is also the local user; other is the
        /// player named Friend. State labels only me as "you".
        /// </summary>
        public CharacterMaster me, other;
        /// <summary>
        /// Neither is owned until a test calls GrantEntitlementForTest, and only dlc1 is enabled in
        /// the run. Voidwalker's body needs dlc1 and the Void Drone's master needs dlc2.
        /// </summary>
        public ExpansionDef dlc1, dlc2;
        /// <summary>
        /// Kept so State can print the track the controller picked on the last frame.
        /// </summary>
        MusicController music;

        public Host(string configDir = null)
        {
            // A new game: no objects and no patches are left from the last one.
            Engine.Reset();
            // UnpatchAll with no id removes the patches of every Harmony instance, so the "host"
            // id does not limit what it clears.
            new Harmony("host").UnpatchAll();
            // The hook is static, so without this a handler left by the previous game's plug-in
            // would still run in the new MusicController's Update.
            MusicController.pickTrackHook = null;
            // This must happen before the plug-in is created, because the BaseUnityPlugin
            // constructor reads Paths.ConfigPath to place its config file. When configDir is null,
            // ConfigPath keeps whatever the last Host set.
            if (configDir != null) BepInEx.Paths.ConfigPath = configDir;
            // The plug-in is added before Build fills the catalogs, spawns the players and sets
            // the local user.
            new GameObject("BepInEx_Manager").AddComponent<RoR2ModMenu.ModMenu>();
            Build();
        }

        static Texture2D Blank() => new Texture2D(16, 16, TextureFormat.RGBA32, false); // missing art: a blank placeholder
        /// <summary>
        /// The sprite covers the whole 16 by 16 blank texture.
        /// </summary>
        static Sprite Icon() => new Sprite { texture = Blank(), textureRect = new Rect(0, 0, 16, 16) };
        /// <summary>
        /// The def's name drops spaces while nameToken keeps them, so "Quick Syringe" gives the
        /// name QuickSyringe. With icon false the pickup sprite stays null, as it does for Lucky
        /// Lens, Ember Ring and Hidden Marker.
        /// </summary>
        static ItemDef Item(string n, ItemTier t, ColorIndex c, bool icon = true, bool hidden = false) =>
            new ItemDef { name = n.Replace(" ", ""), nameToken = n, tier = t, colorIndex = c, hidden = hidden, pickupIconSprite = icon ? Icon() : null };
        /// <summary>
        /// Lunar equipment takes the lunar item colour and all other equipment takes the Equipment
        /// colour; the boss flag does not change it.
        /// </summary>
        static EquipmentDef Equip(string n, bool drop, bool lunar = false, bool boss = false) =>
            new EquipmentDef { name = n.Replace(" ", ""), nameToken = n, canDrop = drop, isLunar = lunar, isBoss = boss, colorIndex = lunar ? ColorIndex.LunarItem : ColorIndex.Equipment, pickupIconSprite = Icon() };
        /// <summary>
        /// Templates are left inactive; Respawn and MasterSummon make working copies of them with
        /// Instantiate.
        /// </summary>
        static GameObject Prefab(string n) { var g = new GameObject(n); g.SetActive(false); return g; }
        /// <summary>
        /// The template is named from the text without spaces plus Body, so "Gunner Drone" gives
        /// GunnerDroneBody. It carries the health, team and input components that the stub
        /// CharacterBody looks up with GetComponent, and a dlc marks it as needing that expansion.
        /// </summary>
        static GameObject Body(string n, float hp, ExpansionDef dlc = null, bool boss = false)
        {
            var g = Prefab(n.Replace(" ", "") + "Body");
            var b = g.AddComponent<CharacterBody>();
            b.baseNameToken = n; b.baseMaxHealth = hp; b.isBoss = boss; b.portraitIcon = Blank();
            g.AddComponent<HealthComponent>(); g.AddComponent<TeamComponent>(); g.AddComponent<InputBankTest>();
            if (dlc != null) g.AddComponent<ExpansionRequirementComponent>().requiredExpansion = dlc;
            return g;
        }
        /// <summary>
        /// The name replaces Body in the body's name, so GolemBody gives GolemMaster; every
        /// occurrence of Body is replaced. Inventory is added because CharacterMaster.inventory is
        /// a GetComponent lookup.
        /// </summary>
        static GameObject Master(GameObject body, TeamIndex team, ExpansionDef dlc = null)
        {
            var g = Prefab(body.name.Replace("Body", "Master"));
            var m = g.AddComponent<CharacterMaster>();
            m.bodyPrefab = body; m.teamIndex = team;
            g.AddComponent<Inventory>();
            if (dlc != null) g.AddComponent<ExpansionRequirementComponent>().requiredExpansion = dlc;
            return g;
        }
        /// <summary>
        /// Each drone gets its own 150 hp body and its own Player-team master template; the dlc
        /// marks the master, not the body.
        /// </summary>
        static DroneDef Drone(string n, ItemTier t, ColorIndex c, ExpansionDef dlc = null) =>
            new DroneDef { nameToken = n, tier = t, color = c, icon = Icon(), masterPrefab = Master(Body(n, 150f), TeamIndex.Player, dlc) };
        static MusicTrackDef Track(string n, string comment, float length) => new MusicTrackDef { cachedName = n, comment = comment, length = length };
        /// <summary>
        /// Only a Menu scene is offline, so of the four scenes only title is.
        /// </summary>
        static SceneDef Scene(string id, string n, SceneType t, MusicTrackDef track) => new SceneDef { cachedName = id, nameToken = n, sceneType = t, isOfflineScene = t == SceneType.Menu, mainTrack = track };
        static GameObject Thing(string n, float x, float z) { var g = new GameObject(n); g.transform.position = new Vector3(x, 0, z); return g; }
        /// <summary>
        /// Placed on the x axis at z 0. The cost is in money, the PurchaseInteraction default cost
        /// type.
        /// </summary>
        static PurchaseInteraction Buy(string n, float x, int cost) { var p = Thing(n, x, 0).AddComponent<PurchaseInteraction>(); p.displayNameToken = n; p.cost = cost; return p; }
        /// <summary>
        /// Unlike Master, this builds an active object named after the player rather than a
        /// template. It links NetworkUser and PlayerCharacterMasterController both ways and spawns
        /// the body at once.
        /// </summary>
        static CharacterMaster Player(string n, GameObject body, Vector3 at)
        {
            var g = new GameObject(n);
            g.AddComponent<Inventory>();
            var m = g.AddComponent<CharacterMaster>();
            m.teamIndex = TeamIndex.Player; m.bodyPrefab = body;
            var u = new GameObject(n + "User").AddComponent<NetworkUser>();
            u.userName = n; u.master = m;
            g.AddComponent<PlayerCharacterMasterController>().networkUser = u;
            m.Respawn(at, Quaternion.identity);
            return m;
        }

        void Build()
        {
            // Items come first because each Inventory sizes its counts from ItemCatalog.itemCount
            // in Awake, and the players and summons below create inventories. SetItemDefs numbers
            // the defs by position, so Quick Syringe is 0, Spring Feather 2 and Glass Crown 4, the
            // indices the chests and pickup use below.
            ItemCatalog.SetItemDefs(new[] {
                Item("Quick Syringe", ItemTier.Tier1, ColorIndex.Tier1Item), Item("Lucky Lens", ItemTier.Tier1, ColorIndex.Tier1Item, false),
                Item("Spring Feather", ItemTier.Tier2, ColorIndex.Tier2Item), Item("Ember Ring", ItemTier.Tier2, ColorIndex.Tier2Item, false),
                Item("Glass Crown", ItemTier.Tier3, ColorIndex.Tier3Item), Item("Titan Heart", ItemTier.Boss, ColorIndex.BossItem),
                Item("Moon Shard", ItemTier.Lunar, ColorIndex.LunarItem), Item("Void Shell", ItemTier.VoidTier1, ColorIndex.VoidItem),
                Item("Hidden Marker", ItemTier.NoTier, ColorIndex.None, false, true) });
            // Rocket Pack, equipment index 0, is the only one that can drop.
            EquipmentCatalog.SetEquipmentDefs(new[] { Equip("Rocket Pack", true), Equip("Moon Mirror", false, lunar: true), Equip("Queen Horn", false, boss: true), Equip("Debug Wand", false) });
            dlc1 = new ExpansionDef { name = "DLC1" };
            dlc2 = new ExpansionDef { name = "DLC2" };
            new GameObject("Run").AddComponent<Run>().enabledExpansions.Add(dlc1);

            GameObject ranger = Body("Ranger", 110f), brawler = Body("Brawler", 160f), walker = Body("Voidwalker", 120f, dlc1);
            // Only Titan is a boss body.
            GameObject beetle = Body("Beetle", 80f), golem = Body("Golem", 480f), titan = Body("Titan", 2100f, boss: true);
            SurvivorCatalog.allSurvivorDefs = new[] {
                new SurvivorDef { displayNameToken = "Ranger", bodyPrefab = ranger, desiredSortPosition = 1f },
                new SurvivorDef { displayNameToken = "Brawler", bodyPrefab = brawler, desiredSortPosition = 2f },
                new SurvivorDef { displayNameToken = "Voidwalker", bodyPrefab = walker, desiredSortPosition = 3f } };
            // Masters for the three monster bodies, on the Monster team by default; MasterCatalog
            // gets their CharacterMaster components in the same order.
            var monsters = new[] { beetle, golem, titan }.Select(b => Master(b, TeamIndex.Monster)).ToArray();
            MasterCatalog.allAiMasters = monsters.Select(m => m.GetComponent<CharacterMaster>()).ToArray();
            DroneCatalog.allDroneDefs = new[] {
                Drone("Gunner Drone", ItemTier.Tier1, ColorIndex.Tier1Item), Drone("Healing Drone", ItemTier.Tier2, ColorIndex.Tier2Item),
                Drone("Laser Drone", ItemTier.Tier3, ColorIndex.Tier3Item), Drone("Void Drone", ItemTier.Tier2, ColorIndex.VoidItem, dlc2) };
            // Ten bodies: the six characters followed by the four drone bodies, reached through
            // each drone's master template.
            BodyCatalog.allBodyPrefabBodyBodyComponents = new[] { ranger, brawler, walker, beetle, golem, titan }
                .Concat(DroneCatalog.allDroneDefs.Select(d => d.masterPrefab.GetComponent<CharacterMaster>().bodyPrefab)).Select(g => g.GetComponent<CharacterBody>()).ToArray();

            // Frost Theme's comment holds a comma and a line break; Title Theme has an empty
            // comment and length 0.
            var tracks = new[] { Track("Plains Theme", "Stage 1", 185f), Track("Frost Theme", "Stage 2,\nsnow", 242f), Track("Bazaar Tune", "Shop", 95f), Track("Title Theme", "", 0f) };
            MusicTrackCatalog.tracks = tracks;
            SceneDef plains = Scene("golden_plains", "Golden Plains", SceneType.Stage, tracks[0]), frozen = Scene("frozen_wall", "Frozen Wall", SceneType.Stage, tracks[1]),
                bazaar = Scene("bazaar", "Hidden Bazaar", SceneType.Intermission, tracks[2]), title = Scene("title", "Title", SceneType.Menu, tracks[3]);
            SceneCatalog.allSceneDefs = new[] { plains, frozen, bazaar, title };
            // The run starts on Golden Plains, so the music controller picks Plains Theme unless
            // pickTrackHook changes it.
            SceneCatalog.mostRecentSceneDef = plains;
            music = new GameObject("Music").AddComponent<MusicController>();

            // The local player spawns at the origin with 100 money; Friend stands 5 units along x.
            me = Player("Host", ranger, Vector3.zero);
            me.money = 100;
            other = Player("Friend", brawler, new Vector3(5, 0, 0));
            // This is the keyboard map the local user's Rewired player reports: W, A, S, D, Space,
            // E, Q and R.
            var keyboard = new ControllerMap { type = ControllerType.Keyboard };
            foreach (var k in new[] { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Space, KeyCode.E, KeyCode.Q, KeyCode.R })
                keyboard.AllMaps.Add(new ActionElementMap { keyCode = k });
            var input = new Rewired.Player();
            input.controllers.maps.all.Add(keyboard);
            LocalUserManager.localUser = new LocalUser { currentNetworkUser = me.GetComponent<PlayerCharacterMasterController>().networkUser, inputPlayer = input };

            // The Gunner Drone is summoned with me's body as summoner, so its master's leader is
            // me and State prints "leader Host".
            new MasterSummon { masterPrefab = DroneCatalog.allDroneDefs[0].masterPrefab, position = new Vector3(2, 0, 2), teamIndexOverride = TeamIndex.Player, summonerBodyObject = me.GetBody().gameObject }.Perform();
            // A Beetle goes at (30, 0, 30) and the Titan at (60, 0, 60), both on the Monster team
            // from their templates; no Golem is spawned.
            new MasterSummon { masterPrefab = monsters[0], position = new Vector3(30, 0, 30) }.Perform();
            new MasterSummon { masterPrefab = monsters[2], position = new Vector3(60, 0, 60) }.Perform();
            Thing("Teleporter", 100, 0).AddComponent<TeleporterInteraction>();
            // The large chest holds Glass Crown (item 4) and costs 50; the small one holds Quick
            // Syringe (item 0) and costs 25. The terminal sells Rocket Pack for 40, at pickup
            // index itemCount 9 plus equipment 0, that is 9.
            Buy("Large Chest", 30, 50).gameObject.AddComponent<ChestBehavior>().dropPickup = PickupCatalog.FindPickupIndex(ItemCatalog.allItemDefs[4].itemIndex);
            Buy("Small Chest", 10, 25).gameObject.AddComponent<ChestBehavior>().dropPickup = PickupCatalog.FindPickupIndex(ItemCatalog.allItemDefs[0].itemIndex);
            Buy("Shop Terminal", 20, 40).gameObject.AddComponent<ShopTerminalBehavior>().pickupIndex = PickupCatalog.FindPickupIndex((EquipmentIndex)0);
            // A loose Spring Feather pickup lies at x 15.
            Thing("Pickup", 15, 0).AddComponent<GenericPickupController>().pickupIndex = PickupCatalog.FindPickupIndex(ItemCatalog.allItemDefs[2].itemIndex);
            // Two objects are named Portal: the one at x 80 leads to Frozen Wall and the one at x
            // 40 to Hidden Bazaar.
            Thing("Portal", 80, 0).AddComponent<SceneExitController>().destinationScene = frozen;
            Thing("Portal", 40, 0).AddComponent<SceneExitController>().destinationScene = bazaar;
        }

        /// <summary>
        /// Splits the trimmed line at its first space into a command and an argument. key, click,
        /// type, slide and wait fall through to two frames and return an empty string or a click
        /// miss; hurt, frame, state, blank and skipped lines return without those frames.
        /// </summary>
        public string Do(string line)
        {
            var w = line.Trim().Split(new[] { ' ' }, 2);
            var arg = w.Length > 1 ? w[1] : "";
            switch (w[0])
            {
                // Enum.Parse needs the exact KeyCode name, such as Space; an unknown name throws
                // out of Do and so out of Main.
                case "key": Engine.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg)); break;
                case "click":
                    // A last word that parses as an int is the count: "Large Chest 2" gives the
                    // text Large Chest and n 2, while "Large Chest" keeps the whole text with n 1.
                    // sp > 0 keeps a lone word such as "5" as the text.
                    int sp = arg.LastIndexOf(' '), n = 1;
                    bool numbered = sp > 0 && int.TryParse(arg.Substring(sp + 1), out n);
                    Engine.Click(numbered ? arg.Substring(0, sp) : arg, numbered ? n : 1);
                    break;
                // "type 2 hello world" gives field 2 the text hello world; with no text the field
                // gets an empty string.
                case "type": var t = arg.Split(new[] { ' ' }, 2); Engine.Type(int.Parse(t[0]), t.Length > 1 ? t[1] : ""); break;
                // Invariant culture means the value always uses a dot, as in "slide 1 0.5".
                case "slide": var s = arg.Split(' '); Engine.Slide(int.Parse(s[0]), float.Parse(s[1], CultureInfo.InvariantCulture)); break;
                // Only moves the clock; the two frames after the switch then run at the later
                // time.
                case "wait": Engine.time += float.Parse(arg, CultureInfo.InvariantCulture); break;
                case "hurt":
                    // The game hurts every player's body, as its monsters would.
                    foreach (var p in PlayerCharacterMasterController.instances) { var b = p.master.GetBody(); if (b != null) b.healthComponent.TakeDamage(float.Parse(arg, CultureInfo.InvariantCulture)); }
                    // No frame runs after hurt, so the next command's frames are the first to see
                    // the damage.
                    return "";
                // Runs a single frame and returns Engine.text, one entry per line.
                case "frame": Engine.Frame(); return string.Join("\n", Engine.text) + "\n";
                case "state": return State();
                // A blank or all-space line trims to an empty command.
                case "": return "";
                // Any line whose first word starts with # is skipped, whatever follows it.
                default: return line.StartsWith("#") ? "" : "unknown command: " + line + "\n";
            }
            // The input's frame, then one more, so that what the game does each frame has answered it.
            Engine.Frame();
            // clicked is read after each frame, and the miss message is given only for click and
            // only when neither frame set it.
            bool hit = Engine.clicked;
            Engine.Frame();
            return w[0] == "click" && !hit && !Engine.clicked ? "nothing to click: " + arg + "\n" : "";
        }

        /// <summary>
        /// Writes one line per player, then one per body not controlled by a player (drones and
        /// monsters), then the team sizes, the stage and the track.
        /// </summary>
        string State()
        {
            var sb = new StringBuilder();
            foreach (var p in PlayerCharacterMasterController.instances)
            {
                var m = p.master;
                var inv = m.inventory;
                // Lists every item with a count above zero, hidden ones included, in the form
                // "Quick Syringe x2"; an empty list prints -.
                var held = string.Join(", ", ItemCatalog.allItemDefs.Where(d => inv.GetItemCount(d.itemIndex) > 0).Select(d => d.nameToken + " x" + inv.GetItemCount(d.itemIndex)));
                // GetEquipmentDef gives null for EquipmentIndex.None, which prints as -.
                var eq = EquipmentCatalog.GetEquipmentDef(inv.currentEquipmentIndex);
                sb.AppendLine((m == me ? "you " : "player ") + p.networkUser.userName + ": " + Describe(m.GetBody()) + " | money " + m.money
                    + " | items " + (held == "" ? "-" : held) + " | equipment " + (eq != null ? eq.nameToken : "-"));
            }
            foreach (var b in CharacterBody.readOnlyInstancesList.Where(x => !x.isPlayerControlled))
                sb.AppendLine("body " + Describe(b) + " | team " + b.teamComponent.teamIndex + (b.master.leader != null ? " | leader " + b.master.leader.name : ""));
            // Only bodies carry a TeamComponent, so these counts are of bodies.
            sb.AppendLine("team Player: " + TeamComponent.GetTeamMembers(TeamIndex.Player).Count() + " | team Monster: " + TeamComponent.GetTeamMembers(TeamIndex.Monster).Count());
            sb.AppendLine("stage " + SceneCatalog.mostRecentSceneDef.cachedName + " | music " + (music.currentTrack != null ? music.currentTrack.cachedName : "-"));
            return sb.ToString();
        }
        /// <summary>
        /// A null body prints dead. Health and max health round to whole numbers, and damage and
        /// crit multiplier to one decimal, so 12 damage with a multiplier of 2 prints "dmg 12 crit
        /// x2". " god" is appended while godMode is on.
        /// </summary>
        static string Describe(CharacterBody b) => b == null ? "dead" : string.Format(CultureInfo.InvariantCulture,
            "{0} at {1} hp {2:0}/{3:0} dmg {4:0.#} crit x{5:0.#}{6}", b.GetDisplayName(), b.transform.position, b.healthComponent.health, b.maxHealth, b.damage, b.critMultiplier, b.healthComponent.godMode ? " god" : "");

        /// <summary>
        /// Reads the file named by the first argument, or standard input, to its end, writing each
        /// command's output as it goes.
        /// </summary>
        public static void Main(string[] args)
        {
            var h = new Host();
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            for (string l; (l = input.ReadLine()) != null;) Console.Write(h.Do(l));
        }
    }
}
