// Stand-in for the game's own code (RoR2): catalogs the host fills, the run, characters, inventories,
// interactables, portals and music, doing the plain work (give, heal, respawn, kill, summon, teleport,
// change stage, disconnect). Not the game. DLC entitlement is a purchase check: it answers "not owned"
// unless a test's own call grants it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : Object
    {
        internal bool owned;
        public void GrantEntitlementForTest() => owned = true;
    }
    public class ExpansionRequirementComponent : MonoBehaviour { public ExpansionDef requiredExpansion; }
}

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum MusicTrackIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss }
    public enum ColorIndex { None, Tier1Item, Tier2Item, Tier3Item, LunarItem, BossItem, VoidItem, Equipment }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum CostTypeIndex { None, Money, LunarCoin }
    public enum SceneType { Invalid, Menu, Stage, Intermission }

    public static class Language
    {
        public static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
    }
    public static class ColorCatalog
    {
        static readonly Color[] colors = { Color.white, Color.white, new Color(0.47f, 0.8f, 0.2f), new Color(0.8f, 0.2f, 0.2f),
            new Color(0.2f, 0.6f, 1f), new Color(0.9f, 0.85f, 0.25f), new Color(0.8f, 0.3f, 0.8f), new Color(1f, 0.5f, 0.1f) };
        public static Color GetColor(ColorIndex i) => colors[(int)i];
    }

    public class ItemDef : Object
    {
        public string nameToken; public bool hidden; public ColorIndex colorIndex; public ItemTier tier; public ItemIndex itemIndex;
        public Sprite pickupIconSprite; public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }
    public class EquipmentDef : Object
    {
        public string nameToken; public bool canDrop, isLunar, isBoss; public ColorIndex colorIndex; public EquipmentIndex equipmentIndex;
        public Sprite pickupIconSprite; public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }
    public static class ItemCatalog
    {
        public static ItemDef[] allItemDefs = new ItemDef[0];
        public static int itemCount => allItemDefs.Length;
        public static void SetItemDefs(ItemDef[] defs) { for (int i = 0; i < defs.Length; i++) defs[i].itemIndex = (ItemIndex)i; allItemDefs = defs; }
    }
    public static class EquipmentCatalog
    {
        static EquipmentDef[] defs = new EquipmentDef[0];
        public static int equipmentCount => defs.Length;
        public static IEnumerable<EquipmentIndex> allEquipment => defs.Select(d => d.equipmentIndex);
        public static EquipmentDef GetEquipmentDef(EquipmentIndex i) => i >= 0 && (int)i < defs.Length ? defs[(int)i] : null;
        public static void SetEquipmentDefs(EquipmentDef[] d) { for (int i = 0; i < d.Length; i++) d[i].equipmentIndex = (EquipmentIndex)i; defs = d; }
    }
    public struct PickupIndex
    {
        public int value;
        public PickupIndex(int value) { this.value = value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
        public bool isValid => value >= 0 && value < ItemCatalog.itemCount + EquipmentCatalog.equipmentCount;
    }
    public class PickupDef
    {
        public string nameToken; public Color baseColor; public ItemTier itemTier = ItemTier.NoTier;
        public Texture iconTexture; public Sprite iconSprite; public AssetReferenceT<Sprite> iconSpriteReference;
    }
    public static class PickupCatalog
    {
        /// <summary>
        /// Pickup numbers here are the item index, then itemCount plus the equipment index, so nine
        /// items put Rocket Pack at 9. The game's PickupCatalog also holds other pickups, such as
        /// lunar coins.
        /// </summary>
        public static PickupIndex FindPickupIndex(ItemIndex i) => new PickupIndex((int)i);
        public static PickupIndex FindPickupIndex(EquipmentIndex e) => e == EquipmentIndex.None ? PickupIndex.none : new PickupIndex(ItemCatalog.itemCount + (int)e);
        public static PickupDef GetPickupDef(PickupIndex p)
        {
            if (!p.isValid) return null;
            if (p.value < ItemCatalog.itemCount)
            {
                var d = ItemCatalog.allItemDefs[p.value];
                return new PickupDef { nameToken = d.nameToken, baseColor = ColorCatalog.GetColor(d.colorIndex), itemTier = d.tier };
            }
            var e = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)(p.value - ItemCatalog.itemCount));
            return new PickupDef { nameToken = e.nameToken, baseColor = ColorCatalog.GetColor(e.colorIndex) };
        }
    }

    public class SurvivorDef : Object
    {
        public string displayNameToken; public bool hidden; public GameObject bodyPrefab; public float desiredSortPosition;
        public ExpansionDef GetRequiredExpansion() { var r = bodyPrefab.GetComponent<ExpansionRequirementComponent>(); return r != null ? r.requiredExpansion : null; }
        public bool CheckLocalUserHasRequiredEntitlement() { var x = GetRequiredExpansion(); return x == null || x.owned; }
    }
    public static class SurvivorCatalog { public static SurvivorDef[] allSurvivorDefs = new SurvivorDef[0]; }
    public static class BodyCatalog { public static CharacterBody[] allBodyPrefabBodyBodyComponents = new CharacterBody[0]; }
    public static class MasterCatalog { public static CharacterMaster[] allAiMasters = new CharacterMaster[0]; }
    public class DroneDef : Object
    {
        public string nameToken; public ColorIndex color; public ItemTier tier; public GameObject masterPrefab;
        public Texture iconTexture; public Sprite icon; public AssetReferenceT<Sprite> iconReference;
        public Sprite GetIcon() => icon;
        public AssetReferenceT<Sprite> GetIconReference() => iconReference;
    }
    public static class DroneCatalog { public static DroneDef[] allDroneDefs = new DroneDef[0]; }

    public class MusicTrackDef : Object { public string cachedName, comment; public float length; }
    public static class MusicTrackCatalog
    {
        public static MusicTrackDef[] tracks = new MusicTrackDef[0];
        public static int musicTrackCount => tracks.Length;
        public static MusicTrackDef GetMusicTrackDef(MusicTrackIndex i) => i >= 0 && (int)i < tracks.Length ? tracks[(int)i] : null;
    }
    public class SceneDef : Object
    {
        public string cachedName, nameToken; public bool isOfflineScene; public SceneType sceneType;
        public Texture previewTexture; public MusicTrackDef mainTrack;
    }
    public static class SceneCatalog { public static SceneDef[] allSceneDefs = new SceneDef[0]; public static SceneDef mostRecentSceneDef; }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public readonly HashSet<ExpansionDef> enabledExpansions = new HashSet<ExpansionDef>();
        void Awake() => instance = this;
        public bool IsExpansionEnabled(ExpansionDef d) => enabledExpansions.Contains(d);
        /// <summary>
        /// Only records the next scene in this stub, whereas the game's Run.AdvanceStage also loads
        /// that scene.
        /// </summary>
        public void AdvanceStage(SceneDef next) => SceneCatalog.mostRecentSceneDef = next;
    }

    public class Inventory : MonoBehaviour
    {
        int[] counts;
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;
        void Awake() => counts = new int[ItemCatalog.itemCount];
        public int GetItemCount(ItemIndex i) => counts[(int)i];
        public void GiveItem(ItemIndex i, int n) => counts[(int)i] += n;
        public void RemoveItem(ItemIndex i, int n) => counts[(int)i] = Math.Max(0, counts[(int)i] - n);
        public void SetEquipmentIndex(EquipmentIndex e) => currentEquipmentIndex = e;
    }
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab; public uint money; public TeamIndex teamIndex = TeamIndex.Monster; public CharacterMaster leader;
        CharacterBody body;
        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => body;
        public void GiveMoney(uint m) => money += m;
        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation)
        {
            if (body != null) Destroy(body.gameObject);
            body = Instantiate(bodyPrefab).GetComponent<CharacterBody>();
            body.transform.position = footPosition;
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            return body;
        }
    }
    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken; public Texture portraitIcon; public bool isBoss; public CharacterMaster master; public float level = 1f;
        public float baseMaxHealth = 100f, baseDamage = 12f, baseMoveSpeed = 7f, baseAttackSpeed = 1f, baseJumpPower = 15f, baseArmor, baseCrit = 1f;
        public float maxHealth, damage, moveSpeed, attackSpeed, jumpPower, armor, crit, critMultiplier;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public Vector3 corePosition => transform.position;
        public bool isPlayerControlled => master != null && master.GetComponent<PlayerCharacterMasterController>() != null;
        public string GetDisplayName() => Language.GetString(baseNameToken);
        public string GetUserName() { var p = master != null ? master.GetComponent<PlayerCharacterMasterController>() : null; return p != null ? p.networkUser.userName : ""; }
        public static CharacterBody[] readOnlyInstancesList => FindObjectsOfType<CharacterBody>();
        /// <summary>
        /// Copies the base stats and fixes critMultiplier at 2, ignoring level and items, whereas
        /// the game's RecalculateStats adds level growth and item effects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RecalculateStats()
        {
            maxHealth = baseMaxHealth; damage = baseDamage; moveSpeed = baseMoveSpeed; attackSpeed = baseAttackSpeed;
            jumpPower = baseJumpPower; armor = baseArmor; crit = baseCrit; critMultiplier = 2f;
        }
    }
    public class HealthComponent : MonoBehaviour
    {
        public float health; public bool godMode;
        public float fullHealth => GetComponent<CharacterBody>().maxHealth;
        public bool alive => health > 0f;
        public void HealFraction(float fraction) => health = Math.Min(fullHealth, health + fullHealth * fraction);
        public void TakeDamage(float amount) { if (godMode || !alive) return; health -= amount; if (!alive) Destroy(gameObject); }
        public void Suicide() { health = 0f; Destroy(gameObject); }
    }
    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public CharacterBody body => GetComponent<CharacterBody>();
        public static IEnumerable<TeamComponent> GetTeamMembers(TeamIndex t) => FindObjectsOfType<TeamComponent>().Where(x => x.teamIndex == t);
    }
    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = new Vector3(0, 0, 1);
        public Vector3 aimOrigin => transform.position;
    }
    public class MasterSummon
    {
        public GameObject masterPrefab, summonerBodyObject; public Vector3 position; public Quaternion rotation; public TeamIndex? teamIndexOverride;
        public CharacterMaster Perform()
        {
            var m = Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            if (teamIndexOverride.HasValue) m.teamIndex = teamIndexOverride.Value;
            if (summonerBodyObject != null) m.leader = summonerBodyObject.GetComponent<CharacterBody>().master;
            m.Respawn(position, rotation);
            return m;
        }
    }
    public static class TeleportHelper { public static void TeleportBody(CharacterBody b, Vector3 to) => b.transform.position = to; }

    public class NetworkUser : MonoBehaviour
    {
        public string userName; public CharacterMaster master;
        public NetworkConnection connectionToClient => new NetworkConnection(gameObject, master.gameObject, master.GetBody() != null ? master.GetBody().gameObject : null);
    }
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public static PlayerCharacterMasterController[] instances => FindObjectsOfType<PlayerCharacterMasterController>();
    }
    public class LocalUser
    {
        public NetworkUser currentNetworkUser; public Rewired.Player inputPlayer;
        public CharacterMaster cachedMaster => currentNetworkUser != null ? currentNetworkUser.master : null;
    }
    public static class LocalUserManager { public static LocalUser localUser; public static LocalUser GetFirstLocalUser() => localUser; }

    public static class InstanceTracker { public static List<T> GetInstancesList<T>() where T : Object => Object.FindObjectsOfType<T>().ToList(); }
    public class TeleporterInteraction : MonoBehaviour { public static TeleporterInteraction instance; void Awake() => instance = this; }
    public class SceneExitController : MonoBehaviour { public SceneDef destinationScene; }
    public class PurchaseInteraction : MonoBehaviour
    {
        public string displayNameToken; public bool available = true; public int cost; public CostTypeIndex costType = CostTypeIndex.Money;
        public string GetDisplayName() => Language.GetString(displayNameToken);
    }
    public class ChestBehavior : MonoBehaviour { public PickupIndex dropPickup = PickupIndex.none; }
    public class ShopTerminalBehavior : MonoBehaviour { public PickupIndex pickupIndex = PickupIndex.none; public PickupIndex CurrentPickupIndex() => pickupIndex; }
    public class GenericPickupController : MonoBehaviour { public PickupIndex pickupIndex = PickupIndex.none; }
    public class MusicController : MonoBehaviour
    {
        public delegate void PickTrackDelegate(MusicController musicController, ref MusicTrackDef newTrack);
        public static PickTrackDelegate pickTrackHook;
        public MusicTrackDef currentTrack;
        void Update()
        {
            var t = SceneCatalog.mostRecentSceneDef != null ? SceneCatalog.mostRecentSceneDef.mainTrack : null;
            pickTrackHook?.Invoke(this, ref t);
            currentTrack = t;
        }
    }
}
