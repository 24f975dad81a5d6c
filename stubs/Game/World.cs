// Stand-in for the game's world: one call starts a small single-process world with the content
// that the project names.
using System.Collections.Generic;
using UnityEngine;

public static class World
{
    /// <summary>Parent of the prefabs: inactive, so templates never wake.</summary>
    public static GameObject PrefabRoot { get; private set; }

    public static void Start()
    {
        PrefabRoot = new GameObject("Prefabs");
        PrefabRoot.SetActive(false);
        var scene = new GameObject("_NetScene", typeof(ZNetScene)).GetComponent<ZNetScene>();
        var words = Localization.instance;
        foreach (var (name, word, health) in new[] { ("Boar", "Boar", 10f), ("Neck", "Neck", 5f), ("Greydwarf", "Greydwarf", 40f) })
        {
            var creature = Prefab(name, typeof(Character));
            creature.GetComponent<Character>().m_name = "$enemy_" + name.ToLowerInvariant();
            creature.GetComponent<Character>().m_health = health;
            words.AddWord("enemy_" + name.ToLowerInvariant(), word);
            scene.m_prefabs.Add(creature);
        }
    }

    /// <summary>A template object under the prefab root, with the components given.</summary>
    public static GameObject Prefab(string name, params System.Type[] components)
    {
        var prefab = new GameObject(name, components);
        prefab.transform.SetParent(PrefabRoot.transform, false);
        return prefab;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    void Awake() { instance = this; }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p && p.name == name);
}
