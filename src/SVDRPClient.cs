/* SVDRPClient.cs
 * 
 * Erzeugt eine TCP-Verbindung zum SVDRP Port des VDR und stellt die wichtigsten 
 * Methoden zur Verfügung.
 * Diese Klasse ändert nichts am VDR.
 */

using System;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace VDRGUI
{
// eigentliche Klasse
    public class SVDRPClient
    {
        TcpClient Server;
        NetworkStream Datenstrom;
        StreamReader DatenstromLeser;
        string Daten;
        string CRLF = "\r\n";

        int VDR_Server_Port;
        string VDR_Server;

        byte[] szDaten;

        public bool connected;
        bool error;

        // CONSTRUCTOR / DESTRUCTOR

        // Konstruktoren
        public SVDRPClient()
        {
        }

        public SVDRPClient(string vdr_server, int port)
        {
            VDR_Server = vdr_server;
            VDR_Server_Port = port;
        }


        // /Konstruktoren

        // LED - Last Error Description
        private System.InvalidOperationException letzte_Fehlermeldung;
        /// <summary>
        /// Holds the last caught InvalidOperationException. A later successful call never clears
        /// it, so it may be stale.
        /// </summary>
        public System.InvalidOperationException getLastErrorMessage()
        {
            return letzte_Fehlermeldung;
        }

        // STEUERMETHODEN

        public string connect(string vdr_server, int port)
        {
            VDR_Server = vdr_server;
            VDR_Server_Port = port;
            return connect();

        }

        public string connect()
        {
            // The server sends a greeting line on connect. It is read here so that the first reply
            // read after a command belongs to that command. An open connection is closed first.
            disconnect();
            Server = new TcpClient(VDR_Server, VDR_Server_Port);
            try
            {
                Datenstrom = Server.GetStream();
                DatenstromLeser = new StreamReader(Server.GetStream());
                string rc = DatenstromLeser.ReadLine();
                check_response(rc);
                connected = true;
                return rc;
            }
            catch (System.InvalidOperationException ex1)
            {
                connected = false;
                Server.Close();
                letzte_Fehlermeldung = ex1;
                return null;
            }

        }

        public bool disconnect()
        {
            // Returns false and closes nothing when no connection is open.
            if (connected == true)
            {
                Datenstrom.Close();
                DatenstromLeser.Close();
                Server.Close();
                connected = false;
            }
            else return false;
            return true;
        }

        private void kommando_schicken(string kommando)
        {
            Daten = kommando + CRLF;
            // Encoding.ASCII turns every character outside ASCII into '?' before sending.
            szDaten = System.Text.Encoding.ASCII.GetBytes(Daten.ToCharArray());
            Datenstrom.Write(szDaten, 0, szDaten.Length);
        }

        private string read_single_line_response()
        {
            try
            {
                string result = DatenstromLeser.ReadLine();
                check_response(result);
                return result;
            }
            catch (System.InvalidOperationException ex1)
            {
                letzte_Fehlermeldung = ex1;
                return null;
            }

        }

        private string read_multi_line_response()
        {
            // wenn mehrere Zeilen empfangen wurden, MUSS eine Zeile nur mit . abschließen.
            string result = "";
            try
            {
                string line = DatenstromLeser.ReadLine();
                check_response(line);

                // A first line starting with "5" is returned alone. Otherwise lines are collected
                // until one is exactly ".", which is not included.
                if (error == false)
                    while (line != ".")
                    {
                        // Each collected line keeps a trailing CRLF, so "a", "b", "." gives
                        // "a\r\nb\r\n".
                        result = result + line + CRLF;
                        line = DatenstromLeser.ReadLine();
                        if (line == null)
                            throw new System.InvalidOperationException("Verbindung beendet ohne Zeile mit .");
                    }
                else
                    result = line;                      // Error-Code in einer Zeile wurde empfangen.

                return result;
            }
            catch (System.InvalidOperationException ex1)
            {
                letzte_Fehlermeldung = ex1;
                return null;
            }
        }

        private void check_response(string response)
        {
            // Sets the error flag for any reply starting with "5". The flag keeps its value until
            // the next reply is checked. A missing reply (connection ended) throws.
            if (response == null)
                throw new System.InvalidOperationException("Verbindung beendet ohne Antwort");
            if (response.StartsWith("5"))
                error = true;
            else error = false;
        }

        // MULTILINE COMMANDS

        // Liste der Timer holen
        public string LSTT(int Nummer)
        {
            kommando_schicken("LSTT " + Nummer);
            return read_multi_line_response();
        }

        public string LSTT()
        {
            kommando_schicken("LSTT");
            return read_multi_line_response();
        }

        // RECORDINGS

        // Gesamte Liste der Aufnahmen holen
        public string LSTR(int Nummer)
        {
            kommando_schicken("LSTR " + Nummer);
            return read_multi_line_response();
        }

        public string LSTR()
        {
            kommando_schicken("LSTR");
            return read_multi_line_response();
        }

        // SINGLELINE COMMANDS

        // STATDISK
        public string[] STAT_DISK()
        {
            string antwort = "";
            kommando_schicken("STAT disk");
            antwort = read_single_line_response();
            // Splits on single spaces, so "A B C" gives three elements, and two adjacent spaces
            // give an empty element between them.
            if (antwort == null) return null;
            return antwort.Split(' ');
        }
    }
}
