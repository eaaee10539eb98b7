using UnityEngine;
using UnityStandIn;

/// <summary>
/// The scenes' loaders. Scenes are not written: a loader creates the scene's root objects and adds
/// the components that the code shows the scene holds; their unwritten fields become placeholders.
/// The first registered is scene 0.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Player.RegisterScene("Title", Title);
        Player.RegisterScene("Op", Op);
        Player.RegisterScene("UISystemGen", Lobby);
        Player.RegisterScene("Widgets", Widgets);
    }

    /// <summary>The title screen: InitMode.</summary>
    static void Title()
    {
        Player.Add<InitMode>(new GameObject("InitMode"));
    }

    /// <summary>The loading screen: InitPrefab, which loads the lobby additively.</summary>
    static void Op()
    {
        Player.Add<InitPrefab>(new GameObject("InitPrefab"));
    }

    /// <summary>The lobby's root, "____GameObject".</summary>
    static void Lobby()
    {
        Player.Add<BaseLobbyMode>(new GameObject("____GameObject"));
    }

    /// <summary>
    /// Components whose screens come with later parts, each on a bare object: the guild search's
    /// name input (InputTextNum) and a blinking caption (TwinkLabel).
    /// </summary>
    static void Widgets()
    {
        GameObject name = new GameObject("NameInput");
        UIInput input = Player.Add<UIInput>(name);
        input.characterLimit = 12;
        input.onChange.Add(new EventDelegate(Player.Add<InputTextNum>(name), "UpdateDisplay"));
        GameObject caption = new GameObject("Caption");
        Player.Add<UILabel>(caption).text = "touch";
        Player.Add<TwinkLabel>(caption).Speed = 2f;
    }
}
