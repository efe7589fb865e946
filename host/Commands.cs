// The host's commands: click, type, tap, drag, key, pause, resume and show.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>
    /// Splits a command line into a verb and its argument, refreshes object names, then dispatches
    /// the verb. For example "click  OnClickLogin " is trimmed to "click OnClickLogin", giving verb
    /// "click" and rest "OnClickLogin". Most input actions are handed to Engine.Enqueue as closures
    /// rather than run here, but a match against an Engine.Gui entry in Click or Type is applied at
    /// once.
    /// </summary>
    public static void Run(string line)
    {
        // Trimming first means leading spaces cannot make the verb empty, and a blank line falls
        // through to the empty-verb case.
        line = line.Trim();
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        // Only the argument's ends are trimmed, so spaces inside it survive; Type depends on this
        // to keep the typed text intact.
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        // Renaming runs before every command so that rows, friend buttons and cards created since
        // the last command can already be found by their derived names.
        Name();
        switch (verb)
        {
            case "": break;
            case "show": Show(); break;
            case "click": Click(rest); break;
            case "type": Type(rest); break;
            case "tap":
                GameObject tapped = Find(rest);
                // The tapped object is looked up now, but its position is read only when the
                // queued closure runs.
                if (tapped != null) Engine.Enqueue(() => Input.Tap(tapped.transform.position));
                break;
            case "drag":
                GameObject dragged = Find(rest);
                // Only the begin-drag handler is invoked, with a new, empty PointerEventData; a
                // missing object or an object without that handler leads to nothing being queued.
                IBeginDragHandler handler = dragged?.GetComponent<IBeginDragHandler>();
                if (handler != null) Engine.Enqueue(() => handler.OnBeginDrag(new PointerEventData()));
                break;
            case "key":
                // Escape is the only key name recognised; any other argument is reported back and
                // nothing is queued.
                if (rest == "escape") Engine.Enqueue(() => Input.PressKey(KeyCode.Escape));
                else Engine.Output("unknown key: " + rest);
                break;
            case "pause": Engine.Enqueue(() => Engine.Pause(true)); break;
            case "resume": Engine.Enqueue(() => Engine.Pause(false)); break;
            default: Engine.Output("unknown command: " + verb); break;
        }
    }

    /// <summary>
    /// Returns the first object from Engine.AllActive whose trimmed name equals the argument, is
    /// active in the hierarchy and passes the optional filter. A miss is reported and yields null,
    /// so callers must check for it.
    /// </summary>
    static GameObject Find(string name, Func<GameObject, bool> fits = null)
    {
        GameObject found = Engine.AllActive().FirstOrDefault(go => go.name.Trim() == name && go.activeInHierarchy && (fits == null || fits(go)));
        if (found == null) Engine.Output("no such object on screen: " + name);
        return found;
    }

    static void Click(string name)
    {
        // An object qualifies if it has a Button, or a Collider2D that is enabled. When several
        // share the name, the first in Engine.AllActive wins, even if a later one is the Button.
        GameObject go = Engine.AllActive().FirstOrDefault(o => o.name.Trim() == name && o.activeInHierarchy
            && (o.GetComponent<Button>() != null || (o.GetComponent<Collider2D>() != null && o.GetComponent<Collider2D>().enabled)));
        if (go != null && go.GetComponent<Button>() != null)
        {
            Button button = go.GetComponent<Button>();
            // A non-interactable button is reported, but the click is still queued.
            if (!button.interactable) Engine.Output(name + " is not interactable");
            Engine.Enqueue(button.Click);
        }
        else if (go != null) Engine.Enqueue(() => Engine.MouseDown(go));
        else if (Engine.Gui.Any(g => g.kind == "button" && g.label == name)) Engine.ClickGui(name);
        else Engine.Output("no such button on screen: " + name);
    }

    /// <summary>
    /// Takes "name text" and types the text into the named field. For "type username  alice" the
    /// name is "username" and the text is " alice", because only the first space is dropped.
    /// </summary>
    static void Type(string rest)
    {
        int space = rest.IndexOf(' ');
        string name = space < 0 ? rest : rest.Substring(0, space);
        string text = space < 0 ? "" : rest.Substring(space + 1);
        // Unlike Find and Click, the name is compared without trimming the object's name.
        GameObject go = Engine.AllActive().FirstOrDefault(o => o.name == name && o.activeInHierarchy && o.GetComponent<InputField>() != null);
        if (go != null) Engine.Enqueue(() => go.GetComponent<InputField>().Type(text));
        else
        {
            // GUI field labels are compared through Plain, so "username" matches a label written
            // "username:".
            var field = Engine.Gui.FirstOrDefault(g => g.kind == "field" && Plain(g.label) == Plain(name));
            // A miss is detected by a null label on the entry FirstOrDefault returns.
            if (field.label != null) Engine.TypeGui(field.label, text);
            else Engine.Output("no such field on screen: " + name);
        }
    }

    /// <summary>
    /// Strips surrounding spaces and trailing colons. " User name : " becomes "User name :", then
    /// "User name ", then "User name".
    /// </summary>
    static string Plain(string label)
    {
        return label.Trim().TrimEnd(':').Trim();
    }

    // Names the rows, friend buttons and cards that the scripts make, so that a command can reach them.
    public static void Name()
    {
        foreach (GameObject go in Engine.AllActive())
        {
            RoomList row = go.GetComponent<RoomList>();
            if (row != null) go.name = "Room " + row.roomNumber;
            FriendButton friend = go.GetComponent<FriendButton>();
            if (friend != null) go.name = "Friend " + friend.friendNickname;
            Card card = go.GetComponent<Card>();
            // Cards whose parent is tagged "Player0" keep their names. Any other card becomes
            // "<parent name> Card <index>"; for example, index 3 under "Player2" becomes "Player2
            // Card 3".
            if (card != null && go.transform.parent != null && go.transform.parent.gameObject.tag != "Player0")
            {
                go.name = go.transform.parent.gameObject.name + " Card " + card.cardIndex;
            }
        }
    }

    /// <summary>
    /// Prints the scene name, then each root object's tree starting at depth 1, then every
    /// Engine.Gui entry with its kind, label and, when present, its quoted value.
    /// </summary>
    public static void Show()
    {
        Name();
        Engine.Output("scene: " + Engine.ActiveScene);
        // The roots are copied into a list before printing, so the walk does not iterate the live
        // sequence.
        foreach (GameObject root in Engine.AllActive().Where(go => go.transform.parent == null).ToList()) Show(root, 1);
        foreach (var g in Engine.Gui)
        {
            Engine.Output("  [gui " + g.kind + "] " + g.label + (g.value != null ? " \"" + g.value + "\"" : ""));
        }
    }

    /// <summary>
    /// Prints one line per object that has something to show, indented two spaces per depth level,
    /// so depth 2 gives four spaces. It then recurses into every child whose own active flag is
    /// set.
    /// </summary>
    static void Show(GameObject go, int depth)
    {
        string indent = new string(' ', depth * 2);
        string name = go.name.Trim();
        Card card = go.GetComponent<Card>();
        Sync sync = go.GetComponent<Sync>();
        // Another player's seat is summarised as a count of cards that have a sprite. The method
        // returns before listing those cards or recursing, so their faces are never printed.
        if (sync != null && sync.player && sync.syncPlayer != Room.player)
        {
            int cards = sync.card.Count(c => c != null && c.spriteRender.sprite != null);
            Engine.Output(indent + name + " (" + sync.syncPlayer + "): " + cards + " cards face down");
            return;
        }
        var parts = new List<string>();
        Text text = go.GetComponent<Text>();
        if (text != null && !string.IsNullOrWhiteSpace(text.text))
        {
            // Any alignment whose name ends in "Right" (upper, middle or lower) adds the [right]
            // mark.
            parts.Add("\"" + text.text + "\"" + (text.alignment.ToString().EndsWith("Right") ? " [right]" : ""));
        }
        InputField field = go.GetComponent<InputField>();
        if (field != null) parts.Add("[field] \"" + field.text + "\"");
        Button button = go.GetComponent<Button>();
        if (button != null) parts.Add("[button]" + (button.interactable ? "" : " (not interactable)"));
        SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
        // Objects named "highlight" are skipped so the dimming overlay is not listed as a card. A
        // card counts as dimmed when its highlight renderer is enabled and that renderer's object
        // is active in the hierarchy.
        if (sprite != null && sprite.enabled && sprite.sprite != null && go.name != "highlight")
        {
            bool dimmed = card != null && card.highlight.enabled && card.highlight.gameObject.activeInHierarchy;
            parts.Add("[card] " + sprite.sprite.name + (dimmed ? " (dimmed)" : ""));
        }
        if (go.name.StartsWith("panel", StringComparison.OrdinalIgnoreCase)) parts.Add("[panel]");
        // An object with nothing to show prints no line, but its children are still walked below.
        if (parts.Count > 0) Engine.Output(indent + name + ": " + string.Join(" ", parts));
        for (int i = 0; i < go.transform.childCount; i++)
        {
            if (go.transform.GetChild(i).gameObject.activeSelf) Show(go.transform.GetChild(i).gameObject, depth + 1);
        }
    }
}
