// Stand-in for Windows' reg.exe: `reg export <key> <file> [/y]` and `reg import <file>`, in the
// .reg text format (Windows Registry Editor Version 5.00), on Mono's registry
// (HKEY_LOCAL_MACHINE lives in MONO_REGISTRY_PATH).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace RegStandIn
{
    internal static class Program
    {
        private const string Header = "Windows Registry Editor Version 5.00";

        private static int Main(string[] args)
        {
            try
            {
                // The /y argument is never read, so export always overwrites the file; reg.exe
                // asks before replacing an existing file unless /y is given.
                if (args.Length >= 3 && args[0].Equals("export", StringComparison.OrdinalIgnoreCase))
                    return Export(args[1], args[2]);
                if (args.Length >= 2 && args[0].Equals("import", StringComparison.OrdinalIgnoreCase))
                    return Import(args[1]);
                Console.Error.WriteLine("usage: reg export <key> <file> [/y] | reg import <file>");
                return 1;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ERROR: " + ex.Message);
                return 1;
            }
        }

        private static RegistryKey Root(string sPath, out string sSubKey)
        {
            int slash = sPath.IndexOf('\\');
            string root = slash < 0 ? sPath : sPath.Substring(0, slash);
            sSubKey = slash < 0 ? "" : sPath.Substring(slash + 1);
            // Only HKLM and HKCU, by short or long name, are accepted here; reg.exe also takes
            // HKCR, HKU and HKCC.
            switch (root.ToUpperInvariant())
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                default:
                    throw new ArgumentException("Invalid key name: " + sPath);
            }
        }

        private static int Export(string sKey, string sFile)
        {
            string subKey;
            RegistryKey root = Root(sKey, out subKey);
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                if (key == null)
                    throw new ArgumentException("The system was unable to find the specified registry key or value.");
                var text = new StringBuilder(Header + "\r\n\r\n");
                ExportKey(key, (root == Registry.LocalMachine ? "HKEY_LOCAL_MACHINE\\" : "HKEY_CURRENT_USER\\") + subKey, text);
                File.WriteAllText(sFile, text.ToString(), Encoding.Unicode);
            }
            return 0;
        }

        private static void ExportKey(RegistryKey key, string sPath, StringBuilder text)
        {
            text.Append("[" + sPath + "]\r\n");
            foreach (string name in key.GetValueNames())
            {
                string quoted = name == "" ? "@" : Quote(name);
                object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                switch (key.GetValueKind(name))
                {
                    case RegistryValueKind.DWord:
                        text.AppendFormat("{0}=dword:{1:x8}\r\n", quoted, (int)value);
                        break;
                    case RegistryValueKind.QWord:
                        text.AppendFormat("{0}=hex(b):{1}\r\n", quoted, Hex(BitConverter.GetBytes((long)value)));
                        break;
                    case RegistryValueKind.MultiString:
                        text.AppendFormat("{0}=hex(7):{1}\r\n", quoted, Hex(Encoding.Unicode.GetBytes(string.Join("\0", (string[])value) + "\0\0")));
                        break;
                    case RegistryValueKind.ExpandString:
                        text.AppendFormat("{0}=hex(2):{1}\r\n", quoted, Hex(Encoding.Unicode.GetBytes(value + "\0")));
                        break;
                    case RegistryValueKind.Binary:
                        text.AppendFormat("{0}=hex:{1}\r\n", quoted, Hex((byte[])value));
                        break;
                    default:
                        text.AppendFormat("{0}={1}\r\n", quoted, Quote(value.ToString()));
                        break;
                }
            }
            text.Append("\r\n");
            foreach (string name in key.GetSubKeyNames())
            {
                using (RegistryKey child = key.OpenSubKey(name))
                    ExportKey(child, sPath + "\\" + name, text);
            }
        }

        private static string Quote(string s)
        {
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string Hex(byte[] bytes)
        {
            return string.Join(",", bytes.Select(b => b.ToString("x2")));
        }

        private static int Import(string sFile)
        {
            // Lines ending in a backslash go on in the next line.
            string content = File.ReadAllText(sFile).Replace("\\\r\n", "").Replace("\\\n", "");
            RegistryKey key = null;
            foreach (string raw in content.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line == Header || line.StartsWith(";"))
                    continue;
                // A "[-key]" line is not read as a deletion, as reg.exe reads it; its leading
                // minus reaches Root, which throws.
                if (line.StartsWith("["))
                {
                    key?.Dispose();
                    key = null;
                    string path = line.Substring(1, line.Length - 2);
                    string subKey;
                    key = Root(path, out subKey).CreateSubKey(subKey);
                    continue;
                }
                if (key == null)
                    continue;

                int pos = 0;
                string name = line[0] == '@' ? "" : ReadQuoted(line, ref pos);
                int eq = line.IndexOf('=', line[0] == '@' ? 0 : pos);
                SetValue(key, name, line.Substring(eq + 1));
            }
            key?.Dispose();
            return 0;
        }

        private static string ReadQuoted(string s, ref int pos)
        {
            var sb = new StringBuilder();
            for (pos = 1; pos < s.Length && s[pos] != '"'; pos++)
            {
                if (s[pos] == '\\')
                    pos++;
                sb.Append(s[pos]);
            }
            pos++;
            return sb.ToString();
        }

        private static void SetValue(RegistryKey key, string sName, string sData)
        {
            if (sData.StartsWith("\""))
            {
                int pos = 0;
                key.SetValue(sName, ReadQuoted(sData, ref pos), RegistryValueKind.String);
                return;
            }
            if (sData.StartsWith("dword:"))
            {
                key.SetValue(sName, unchecked((int)uint.Parse(sData.Substring(6), NumberStyles.HexNumber)), RegistryValueKind.DWord);
                return;
            }
            // A "name"=- line, which reg.exe reads as deleting the value, has no colon here, so
            // Substring throws.
            int colon = sData.IndexOf(':');
            string kind = sData.Substring(0, colon);
            byte[] bytes = sData.Substring(colon + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => byte.Parse(b.Trim(), NumberStyles.HexNumber)).ToArray();
            switch (kind)
            {
                case "hex(7)":
                    key.SetValue(sName, Encoding.Unicode.GetString(bytes).TrimEnd('\0').Split('\0'), RegistryValueKind.MultiString);
                    break;
                case "hex(2)":
                    key.SetValue(sName, Encoding.Unicode.GetString(bytes).TrimEnd('\0'), RegistryValueKind.ExpandString);
                    break;
                case "hex(b)":
                    key.SetValue(sName, BitConverter.ToInt64(bytes, 0), RegistryValueKind.QWord);
                    break;
                // Every other hex(n) kind, such as hex(4), is stored as REG_BINARY here, where
                // reg.exe stores the kind that n names.
                default:
                    key.SetValue(sName, bytes, RegistryValueKind.Binary);
                    break;
            }
        }
    }
}
