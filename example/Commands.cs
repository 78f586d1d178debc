// The start's typed commands (see Program.cs) and the `show` listing.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Commands keeps no state: each command reads its arguments by position from the split words. A
/// missing or unparsable argument throws, and Run reports it as a failed command.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Runs one typed line; returns how many seconds the game should run before the next line.
    /// </summary>
    public static float Run(string line)
    {
        // Splitting on single spaces with RemoveEmptyEntries makes a run of spaces act as one
        // separator, so "key   A" gives ["key", "A"]. There is no quoting, so no argument can hold
        // a space.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank or all-space line prints nothing and returns 0, so the next line runs at once.
        if (words.Length == 0)
        {
            return 0f;
        }
        Console.WriteLine("> " + line.Trim());
        try
        {
            switch (words[0])
            {
                case "key":
                    // The parse ignores case, so "space" and "Space" both name KeyCode.Space. An
                    // unknown name throws and is reported as "Command failed".
                    Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    return 0.1f;
                case "click":
                    // The third word, if any, names the method, and all later words become its
                    // arguments. For example, "click Panel SetLevel 3" gives object Panel, method
                    // SetLevel and args ["3"].
                    Click(words[1], words.Length > 2 ? words[2] : null, words.Skip(3).ToArray());
                    return 0.1f;
                case "mouse":
                    // The button number is parsed before the pointer moves, so a bad number
                    // changes nothing. The button is held down for one 0.03-second frame and then
                    // released.
                    int button = int.Parse(words[1]);
                    Host.SetMouse(new Vector3(Number(words[2]), Number(words[3]), 0f));
                    Host.MouseButton(button, true);
                    Host.RunFrame(0.03f);
                    Host.MouseButton(button, false);
                    return 0.1f;
                case "drag":
                    // Button 0 is pressed at the first point and one frame runs. The pointer then
                    // moves to the second point and another frame runs before release, so the game
                    // sees the held button at both ends.
                    Host.SetMouse(new Vector3(Number(words[1]), Number(words[2]), 0f));
                    Host.MouseButton(0, true);
                    Host.RunFrame(0.03f);
                    Host.SetMouse(new Vector3(Number(words[3]), Number(words[4]), 0f));
                    Host.RunFrame(0.03f);
                    Host.MouseButton(0, false);
                    return 0.1f;
                case "scroll":
                    Host.SetScroll(Number(words[1]));
                    return 0.1f;
                case "wait":
                    // The parsed number is returned as the delay itself, so "wait 2.5" lets the
                    // game run 2.5 seconds before the next line.
                    return Number(words[1]);
                case "show":
                    Show();
                    return 0f;
                case "quit":
                    Host.QuitRequested = true;
                    return 0f;
            }
            // This line is reached only when no case matched, since every case returns.
            Console.WriteLine("Unknown command: " + words[0]);
        }
        catch (Exception e)
        {
            // Every exception is caught, including index errors from missing words and format
            // errors from numbers, so one bad line prints a message and the script goes on with a
            // delay of 0.
            Console.WriteLine("Command failed: " + e.Message);
        }
        return 0f;
    }

    private static float Number(string text)
    {
        // The invariant culture always reads "0.5" as one half, whatever the machine's locale; a
        // comma decimal separator fails to parse.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Sends the pointer events to the named active object, then calls its public method with
    /// the arguments converted to the parameters' types.
    /// </summary>
    public static void Click(string objectName, string method, string[] args)
    {
        // GameObject.Find returns only active objects, which is why the message says "No active
        // object".
        GameObject target = GameObject.Find(objectName);
        if (target == null)
        {
            Console.WriteLine("No active object " + objectName);
            return;
        }
        // One fresh PointerEventData is shared by the down, up and click handlers of this click.
        var data = new PointerEventData();
        foreach (var handler in target.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(data);
        foreach (var handler in target.GetComponents<IPointerUpHandler>()) handler.OnPointerUp(data);
        // Buttons are left out here because their OnPointerClick invokes their onClick listeners.
        // They get the click below only when no method is named, so naming a method never also
        // fires the button's listeners.
        foreach (var handler in target.GetComponents<IPointerClickHandler>())
        {
            if (!(handler is Button))
            {
                handler.OnPointerClick(data);
            }
        }
        if (method == null)
        {
            // With no method named, every Button on the object gets the click through its own
            // OnPointerClick.
            foreach (Button button in target.GetComponents<Button>()) button.OnPointerClick(data);
            return;
        }
        // When a method is named, a non-interactable Button on the object blocks the call; an
        // object without a Button is not checked.
        Button wired = target.GetComponent<Button>();
        if (wired != null && !wired.interactable)
        {
            Console.WriteLine(objectName + " is not interactable");
            return;
        }
        foreach (Component component in target.GetComponents<Component>())
        {
            // GetMethods lists public methods, inherited ones included. The first match by name
            // and parameter count wins, searching components in GetComponents order, so among
            // same-count overloads the first one listed is taken.
            MethodInfo info = component.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
            if (info != null)
            {
                // Each word is converted to the type of the parameter at its position. A failed
                // conversion throws into Run's catch; an exception inside the invoked method
                // arrives there wrapped by reflection.
                object[] values = info.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
                info.Invoke(component, values);
                return;
            }
        }
        Console.WriteLine("No public method " + method + " on " + objectName);
    }

    private static object Convert(string text, Type type)
    {
        // A word made of two quote marks stands for the empty string, since an empty word cannot
        // survive the split.
        if (text == "\"\"")
        {
            text = string.Empty;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        // Non-enum types go through ChangeType with the invariant culture: "3" becomes an int,
        // "true" a bool and "1.5" a float. A type that ChangeType cannot reach throws.
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Prints each active object with what the screen shows of it.
    /// </summary>
    public static void Show()
    {
        Console.WriteLine("Scene " + Application.loadedLevelName);
        // Objects under an inactive parent fail activeInHierarchy and are left out.
        foreach (GameObject go in Host.AllObjects.Where(g => g.activeInHierarchy))
        {
            string parts = string.Empty;
            Text text = go.GetComponent<Text>();
            // Newlines are escaped so each object stays on one output line.
            if (text != null && text.text.Length > 0) parts += " text=\"" + text.text.Replace("\n", "\\n") + "\"";
            TextMesh mesh = go.GetComponent<TextMesh>();
            if (mesh != null && mesh.text.Length > 0) parts += " textmesh=\"" + mesh.text + "\"";
            Image image = go.GetComponent<Image>();
            // The fill is shown only below 1, with two decimals, so a fillAmount of 0.25 adds "
            // fill=0.25". A disabled Image adds nothing.
            if (image != null && image.enabled) parts += " image=" + (image.sprite != null ? image.sprite.name : "none") + (image.fillAmount < 1f ? " fill=" + image.fillAmount.ToString("0.00") : string.Empty);
            Button button = go.GetComponent<Button>();
            if (button != null) parts += button.interactable ? " [button]" : " [button, not interactable]";
            Animator animator = go.GetComponent<Animator>();
            if (animator != null && Host.AnimatorState(animator) != null) parts += " animator=" + Host.AnimatorState(animator);
            // Only MonoBehaviour type names are listed, so built-in components such as Transform
            // or Camera never appear.
            string components = string.Join(",", go.GetComponents<MonoBehaviour>().Select(c => c.GetType().Name));
            // An object with neither a listed MonoBehaviour nor any shown part is skipped.
            if (parts.Length > 0 || components.Length > 0)
            {
                Console.WriteLine("  " + go.name + (components.Length > 0 ? " (" + components + ")" : string.Empty) + parts);
            }
        }
        // GUI boxes from Host are printed after all objects.
        foreach (string box in Host.GuiBoxes)
        {
            Console.WriteLine("  GUI box: " + box);
        }
    }
}
