/*
 * Loads all arena content once, from a JSON file embedded in the assembly. Each item of each known
 * section becomes its data class, indexed by section and ID. The Get methods look items up and
 * return them through the requested interface, or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArenaMode.CoreGameplay;
using Newtonsoft.Json.Linq;

namespace ArenaMode
{
    public class JsonContentProvider : AContentProvider
    {
        private const string ContentFile = "ArenaContent.json";

        /// <summary>
        /// Maps each top-level JSON array to the class its items get when they have no Type.
        /// </summary>
        private static readonly Dictionary<string, Type> Sections = new Dictionary<string, Type>
        {
            ["characters"] = typeof(ArenaCharacterData), ["equipments"] = typeof(EquipmentData),
            ["spells"] = typeof(ArenaSpellData), ["projectiles"] = typeof(ProjectileData),
            ["buffs"] = typeof(ArenaBuffData), ["vfx"] = typeof(ArenaVfxData), ["mapProps"] = typeof(MapPropData),
            ["powerUps"] = typeof(PowerUpEntityData), ["indicators"] = typeof(SpellIndicatorData)
        };

        private readonly Dictionary<string, object> items = new Dictionary<string, object>();

        protected override void Awake()
        {
            base.Awake();
            var assembly = typeof(JsonContentProvider).Assembly;
            // First throws if no embedded resource name ends with the file name.
            var resource = assembly.GetManifestResourceNames().First(name => name.EndsWith(ContentFile));
            using var reader = new StreamReader(assembly.GetManifestResourceStream(resource));
            var root = JObject.Parse(reader.ReadToEnd());
            foreach (var section in Sections)
            {
                // If a section is missing, root[key] is null and this foreach throws.
                foreach (JObject item in root[section.Key])
                {
                    // A Type value names a class in the default class's namespace. For example,
                    // Type FoxSkill1Data in spells becomes ArenaMode.CoreGameplay.FoxSkill1Data.
                    // Passing true makes an unknown name throw and stop the load.
                    var type = item["Type"] == null ? section.Value
                        : Type.GetType(section.Value.Namespace + "." + item["Type"], true);
                    // The key is section/ID, so when an ID repeats within a section the last item
                    // wins.
                    items[section.Key + "/" + item["ID"]] = item.ToObject(type);
                }
            }
        }

        private T Get<T>(string section, string id) where T : class
        {
            // A null ID, an unknown key or an item that doesn't implement T all give null.
            return id != null && items.TryGetValue(section + "/" + id, out var item) ? item as T : null;
        }

        public override IArenaSpellData GetSpellData(string id) => Get<IArenaSpellData>("spells", id);
        public override IArenaCharacterData GetCharacterData(string id) => Get<IArenaCharacterData>("characters", id);
        public override IEquipmentData GetEquipmentData(string id) => Get<IEquipmentData>("equipments", id);
        public override IProjectileData GetProjectileData(string id) => Get<IProjectileData>("projectiles", id);
        public override IArenaBuffData GetBuffData(string id) => Get<IArenaBuffData>("buffs", id);
        public override IMapPropData GetMapPropData(string id) => Get<IMapPropData>("mapProps", id);
        public override IArenaVfxData GetVfxData(string vfxId) => Get<IArenaVfxData>("vfx", vfxId);
        public override IPowerUpEntityData GetPowerUpEntityData(string id) => Get<IPowerUpEntityData>("powerUps", id);
        public override ISpellIndicatorData GetIndicatorData(string id) => Get<ISpellIndicatorData>("indicators", id);
    }
}
