// Stands in for the part of Windows that registers installed fonts, which Stamp.GetFontFile reads.
// For each TrueType file in the folder (Debian's fonts-liberation unless another is given) it puts
// a copy in the folder that Mono gives for SpecialFolder.Fonts, and writes its file name under its
// full name, as Windows does ("Liberation Serif Bold (TrueType)"), in Mono's registry key
// HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts. Liberation Sans, which has Arial's
// metrics, is registered under Arial's names too. Running it again gives the same result.
// Build and run: mcs RegisterFonts.cs && mono RegisterFonts.exe [folder]
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

class RegisterFonts
{
    static void Main(string[] args)
    {
        string from = args.Length > 0 ? args[0] : "/usr/share/fonts/truetype/liberation";
        string to = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        Directory.CreateDirectory(to);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts"))
        {
            foreach (string file in Directory.GetFiles(from, "*.ttf"))
            {
                string name = Path.GetFileName(file);
                File.Copy(file, Path.Combine(to, name), true);
                byte[] data = File.ReadAllBytes(file);
                string family = GetName(data, 1), fullName = GetName(data, 4);
                key.SetValue(fullName + " (TrueType)", name);
                if (family == "Liberation Sans")
                {
                    key.SetValue("Arial" + fullName.Substring(family.Length) + " (TrueType)", name);
                }
            }
            Console.WriteLine("{0} fonts registered, files in {1}", key.ValueCount, to);
        }
    }

    /// <summary>
    /// Reads a name (1 family, 4 full name) from the font's 'name' table: its Windows, US English
    /// record, which is UTF-16 big-endian.
    /// </summary>
    static string GetName(byte[] d, int nameId)
    {
        for (int t = 0; t < U16(d, 4); t++)
        {
            int record = 12 + 16 * t;
            if (Encoding.ASCII.GetString(d, record, 4) != "name") { continue; }
            int table = U16(d, record + 8) << 16 | U16(d, record + 10);
            int strings = table + U16(d, table + 4);
            for (int i = 0; i < U16(d, table + 2); i++)
            {
                int r = table + 6 + 12 * i;
                if (U16(d, r) == 3 && U16(d, r + 4) == 0x409 && U16(d, r + 6) == nameId)
                {
                    return Encoding.BigEndianUnicode.GetString(d, strings + U16(d, r + 10), U16(d, r + 8));
                }
            }
        }
        throw new InvalidDataException("No name " + nameId + " in the font");
    }

    static int U16(byte[] d, int i)
    {
        return d[i] << 8 | d[i + 1];
    }
}
