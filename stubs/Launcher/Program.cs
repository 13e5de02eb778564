// The phone on a console: prints what the app shows (pages, alerts, toasts, other apps) as it
// happens and reads touches, one a line, from standard input.
using System;
using Launcher;

const string Help = """
    Commands (a target is its text, or #N from the last screen; put a name with spaces in quotes):
      screen                   the current page and its controls
      tap <text>               a button, toolbar item, link or radio option
      type <field> <text>      an entry or editor, by placeholder, AutomationId or the label before it
      pick <picker> <item>     an item of a picker, by title, AutomationId or the label before it
      select <item>            a list item by its displayed text
      toggle <switch>          a switch or check box, by the label before it or AutomationId
      yes | ok | no            answer the open alert (yes and ok press its accept or only button)
      back                     go up one page
      quit
    """;

using var phone = new Phone();
phone.ShownAdded += item => Console.WriteLine(item);
phone.Start();
Console.WriteLine(Help);

string line;
while ((line = Console.ReadLine()) != null)
{
    var (command, rest) = Split(line.Trim());
    if (command == "quit")
        break;
    try
    {
        switch (command)
        {
            case "": break;
            case "screen": Console.WriteLine(phone.Screen()); break;
            case "tap": phone.Tap(Unquote(rest)); break;
            case "type": var (field, text) = Split(rest); phone.Type(field, Unquote(text)); break;
            case "pick": var (picker, item) = Split(rest); phone.Pick(picker, Unquote(item)); break;
            case "select": phone.Select(Unquote(rest)); break;
            case "toggle": phone.Toggle(Unquote(rest)); break;
            case "yes" or "ok": phone.Answer(true); break;
            case "no": phone.Answer(false); break;
            case "back": phone.Back(); break;
            default: Console.WriteLine(Help); break;
        }
    }
    catch (Exception ex) when (ex is InvalidOperationException or TimeoutException)
    {
        Console.WriteLine("! " + ex.Message);
    }
    if (phone.Activity.IsFinishing)
        break;
}

// The first word (or quoted words) and the rest of the line.
static (string Head, string Tail) Split(string text)
{
    if (text.StartsWith('"') && text.IndexOf('"', 1) is int close and > 0)
        return (text[1..close], text[(close + 1)..].Trim());
    int space = text.IndexOf(' ');
    return space < 0 ? (text, "") : (text[..space], text[(space + 1)..].Trim());
}

static string Unquote(string text) => text.Length >= 2 && text[0] == '"' && text[^1] == '"' ? text[1..^1] : text;
