// Stand-in for the ADSI Pathname object (CLSID_Pathname, IADsPathname), which Linux lacks: a
// distinguished name is a list of RDNs "type=value", leaf first, split at unescaped commas, with
// the escapes of RFC 4514.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace HostStub
{
    /// <summary>
    /// Imitates the ADSI Pathname object for distinguished names only. Elements are kept escaped as
    /// given and shown through the display type and escaped mode. Set accepts only ADS_SETTYPE_DN
    /// and Retrieve only the X.500 DN, X.500 parent and leaf formats. RemoveLeafElement, CopyPath
    /// and the IDispatch slots answer E_NOTIMPL, unlike the Windows object, which supports all of
    /// these.
    /// </summary>
    sealed class Pathname : ComObject
    {
        public static readonly Guid CLSID = new Guid("080D0D78-F421-11D0-A36E-00C04FB950DC");

        const int E_ADS_BAD_PATHNAME = unchecked((int)0x80005008);

        const int ADS_SETTYPE_DN = 4;
        const int ADS_DISPLAY_FULL = 1;
        const int ADS_DISPLAY_VALUE_ONLY = 2;
        const int ADS_ESCAPEDMODE_DEFAULT = 1;
        const int ADS_ESCAPEDMODE_ON = 2;
        const int ADS_FORMAT_X500_DN = 7;
        const int ADS_FORMAT_X500_PARENT = 8;
        const int ADS_FORMAT_LEAF = 11;

        // The special characters of RFC 4514 that are escaped with a backslash inside a value.
        const string Special = ",+\"\\<>;=";

        // IADsPathname is dual: the four IDispatch slots come before its own, and answer E_NOTIMPL.
        static readonly VTable IADsPathname = new VTable(new[] { "D592AED4-F420-11D0-A36E-00C04FB950DC" },
            null, null, null, null,
            new PtrIntMethod((self, path, type) => Call<Pathname>(self, p => p.Set(Marshal.PtrToStringBSTR(path), type))),
            new IntMethod((self, type) => Call<Pathname>(self, p => p.SetDisplayType(type))),
            new IntOutPtrMethod((IntPtr self, int format, out IntPtr result) => Return(self, p => p.Retrieve(format), out result)),
            new OutIntMethod((IntPtr self, out int count) =>
            {
                var elements = FromInterface<Pathname>(self)._elements;
                count = elements.Count;
                return HResult.S_OK;
            }),
            new IntOutPtrMethod((IntPtr self, int index, out IntPtr result) => Return(self, p => p.GetElement(index), out result)),
            new PtrMethod((self, leaf) => Call<Pathname>(self, p => p.AddLeafElement(Marshal.PtrToStringBSTR(leaf)))),
            null, null,
            new IntPtrOutPtrMethod((IntPtr self, int reserved, IntPtr text, out IntPtr result) =>
                Return(self, p => EscapeElement(Marshal.PtrToStringBSTR(text)), out result)),
            new OutIntMethod((IntPtr self, out int mode) =>
            {
                mode = FromInterface<Pathname>(self)._escapedMode;
                return HResult.S_OK;
            }),
            new IntMethod((self, mode) => Call<Pathname>(self, p => p._escapedMode = mode)));

        // The RDNs, leaf first, each with its value as it was given (escaped).
        List<KeyValuePair<string, string>> _elements = new List<KeyValuePair<string, string>>();
        int _displayType = ADS_DISPLAY_FULL;
        int _escapedMode = ADS_ESCAPEDMODE_DEFAULT;

        public Pathname() : base(IADsPathname)
        {
        }

        static int Return(IntPtr self, Func<Pathname, string> body, out IntPtr bstr)
        {
            string text = null;
            var hr = HResult.Call(() =>
            {
                text = body(FromInterface<Pathname>(self));
                return HResult.S_OK;
            });
            bstr = hr == HResult.S_OK ? Marshal.StringToBSTR(text) : IntPtr.Zero;
            return hr;
        }

        void Set(string path, int type)
        {
            // Other set types fail with E_NOTIMPL in this stub, whereas the Windows object also
            // parses full ADsPaths and provider or server names.
            if (type != ADS_SETTYPE_DN)
                throw new NotImplementedException();
            _elements = Split(path, ',').Select(ParseRdn).ToList();
        }

        void SetDisplayType(int type)
        {
            if (type != ADS_DISPLAY_FULL && type != ADS_DISPLAY_VALUE_ONLY)
                throw new ArgumentException();
            _displayType = type;
        }

        string Retrieve(int format)
        {
            switch (format)
            {
                case ADS_FORMAT_X500_DN:
                    return string.Join(",", _elements.Select(Display));
                case ADS_FORMAT_X500_PARENT:
                    return string.Join(",", _elements.Skip(1).Select(Display));
                case ADS_FORMAT_LEAF:
                    return _elements.Count == 0 ? string.Empty : Display(_elements[0]);
                // Any other format gives E_NOTIMPL here, where the Windows object also returns
                // forms such as the Windows, provider and server ones.
                default:
                    throw new NotImplementedException();
            }
        }

        string GetElement(int index)
        {
            if (index < 0 || index >= _elements.Count)
                throw new ArgumentOutOfRangeException("index");
            return Display(_elements[index]);
        }

        void AddLeafElement(string leaf)
        {
            _elements.Insert(0, ParseRdn(leaf));
        }

        string Display(KeyValuePair<string, string> rdn)
        {
            var value = _escapedMode == ADS_ESCAPEDMODE_ON || _escapedMode == ADS_ESCAPEDMODE_DEFAULT
                ? rdn.Value : Unescape(rdn.Value);
            return _displayType == ADS_DISPLAY_VALUE_ONLY ? value : rdn.Key + "=" + value;
        }

        /// <summary>
        /// Splits at each separator that no backslash escapes.
        /// </summary>
        static IEnumerable<string> Split(string text, char separator)
        {
            if (string.IsNullOrEmpty(text))
                yield break;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\')
                    i++;
                else if (text[i] == separator)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return text.Substring(start);
        }

        static KeyValuePair<string, string> ParseRdn(string rdn)
        {
            var parts = Split(rdn, '=').ToArray();
            var type = parts.Length > 0 ? parts[0].Trim() : string.Empty;
            if (parts.Length < 2 || type.Length == 0)
                throw new COMException("Bad pathname", E_ADS_BAD_PATHNAME);
            return new KeyValuePair<string, string>(type, TrimUnescaped(rdn.Substring(parts[0].Length + 1)));
        }

        /// <summary>
        /// Removes the spaces around a value that no backslash escapes.
        /// </summary>
        static string TrimUnescaped(string value)
        {
            var start = 0;
            while (start < value.Length && value[start] == ' ')
                start++;
            var end = value.Length;
            while (end > start && value[end - 1] == ' ' && !(end - 2 >= start && value[end - 2] == '\\'))
                end--;
            return value.Substring(start, end - start);
        }

        /// <summary>
        /// Removes the escapes: a backslash before a special character or a space stands for that
        /// character, a backslash before two hex digits for that byte of the UTF-8 text.
        /// </summary>
        static string Unescape(string value)
        {
            var text = new StringBuilder();
            var bytes = new List<byte>();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 2 < value.Length && Uri.IsHexDigit(value[i + 1]) && Uri.IsHexDigit(value[i + 2]))
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                    continue;
                }
                text.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                bytes.Clear();
                if (value[i] == '\\' && i + 1 < value.Length)
                    i++;
                text.Append(value[i]);
            }
            return text.Append(Encoding.UTF8.GetString(bytes.ToArray())).ToString();
        }

        /// <summary>
        /// Escapes the value of "type=value" (or the whole text when it has no type): the special
        /// characters, a leading '#' and the spaces at either end.
        /// </summary>
        static string EscapeElement(string text)
        {
            var equals = text.IndexOf('=');
            var value = text.Substring(equals + 1);
            var escaped = new StringBuilder(text.Substring(0, equals + 1));
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (Special.IndexOf(c) >= 0 || (c == '#' && i == 0) || (c == ' ' && (i == 0 || i == value.Length - 1)))
                    escaped.Append('\\');
                escaped.Append(c);
            }
            return escaped.ToString();
        }
    }
}
