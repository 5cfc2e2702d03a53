// Stand-in for the phone and its Xamarin.Forms platform (no renderer): the start. It starts alraBex.App on the phone
// stand-in and reads commands from stdin, one a line, printing the screen after each; end of input or `quit` ends it.
// Settings persist in the file named by ALRABEX_SETTINGS (Plugin.Settings stand-in); ALRABEX_API / ALRABEX_WS point
// the app at a server (read by the app's Constants).
namespace PhoneHost;

public sealed partial class Phone
{
    /// <summary>Starts alraBex.App on the phone.</summary>
    public static Phone Start() => Start(() => new alraBex.App());
}

static class Program
{
    static void Main()
    {
        using var phone = Phone.Start();
        Console.WriteLine(Phone.Help);
        Console.WriteLine(phone.Screen());
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            Console.WriteLine(phone.Do(line));
    }
}
