/* Example.cs
 *
 * Beispiel: verbindet sich mit einem SVDRP Server und zeigt Begrüßung, Timer, Aufnahmen und
 * Plattenplatz; mit NUMMER auch diesen Timer und diese Aufnahme.
 * Start: dotnet run --project example -- HOST PORT [NUMMER]
 */

using System;

namespace VDRGUI
{
    public class Example
    {
        public static void Main(string[] args)
        {
            SVDRPClient client = new SVDRPClient(args[0], Convert.ToInt32(args[1]));
            Console.WriteLine(client.connect());
            Console.WriteLine(client.LSTT());
            Console.WriteLine(client.LSTR());
            Console.WriteLine(string.Join(" ", client.STAT_DISK()));
            if (args.Length > 2)
            {
                int nummer = Convert.ToInt32(args[2]);
                Console.WriteLine(client.LSTT(nummer));
                Console.WriteLine(client.LSTR(nummer));
            }
            client.disconnect();
        }
    }
}
