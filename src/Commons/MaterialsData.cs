/*
 * Asset that maps MaterialName values to materials: Initialize copies the serialized mappings into
 * a dictionary, and GetMaterial reads only that dictionary, so Initialize must run before any
 * lookup.
 */
using System;
using System.Collections.Generic;
using Characters.Common;
using UnityEngine;
using Log = Core.ToolKits.Log;

namespace Commons
{
    [CreateAssetMenu(fileName = "MaterialsData", menuName = "MaterialsData")]
    public class MaterialsData : ScriptableObject
    {
        [Serializable]
        public class MaterialMapping
        {
            public MaterialName name;
            public Material material;
        }
        
        private readonly Dictionary<MaterialName, Material> _materialsLookup = new();
        public List<MaterialMapping> materialMappings = new();
        
        [SerializeField]
        private string[] searchFolders;
        
        public void Initialize()
        {
            foreach (var mapping in materialMappings)
            {
                // TryAdd keeps the first material for a repeated name and ignores later ones, and
                // a second Initialize call leaves entries already added untouched.
                _materialsLookup.TryAdd(mapping.name, mapping.material);
            }
        }
        
        public Material GetMaterial(MaterialName materialName)
        {
            if (_materialsLookup.TryGetValue(materialName, out var material))
            {
                return material;
            }
            
            // A missing name, or a lookup made before Initialize, logs an error and returns null.
            Log.Error($"找不到材质 {materialName}");
            return null;
        }
    }
}
