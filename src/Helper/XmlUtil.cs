/*
 * Converts objects to and from XML strings. XmlSerialize writes indented XML with no declaration
 * and no namespace attributes; XmlDeserialize reads through XmlStringReader, which swaps every
 * character outside the XML 1.0 Char set for '?' before the parser sees it, so stray control
 * characters in a request do not stop parsing. The ErrorResponse helpers build an ErrorResponse
 * and serialize it the same way.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace GoogleConnect.Helper
{
    public class XmlUtil
    {
        public static string XmlSerialize<T>(T obj)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace keeps XmlSerializer from adding the
            // xmlns:xsi and xmlns:xsd attributes to the root element.
            ns.Add("", "");

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;

            System.IO.StringWriter sw = new System.IO.StringWriter();
            XmlWriter writer = XmlWriter.Create(sw, settings);

            XmlSerializer sl = new XmlSerializer(typeof(T));

            sl.Serialize(writer, obj, ns);

            return sw.ToString();
        }

        public static T XmlDeserialize<T>(string xmlObj)
        {
            // Example: a request holding the control character U+0001 reaches the parser as '?',
            // where XmlReader would otherwise throw for an invalid character.
            XmlUtil.XmlStringReader sr = new XmlUtil.XmlStringReader(xmlObj);
            XmlReader reader = XmlReader.Create(sr);
            XmlSerializer sl = new XmlSerializer(typeof(T));

            return (T)sl.Deserialize(reader);
        }

        public static string ErrorResponse(string name, string message, string request = null)
        {
            var err = new ErrorResponse
            {
                Name = name
                ,
                Message = message
                ,
                Request = request
            };
            return XmlSerialize(err);
        }

        /// <summary>
        /// Also records e.ToString(), which includes the exception type and stack trace, next to
        /// e.Message.
        /// </summary>
        public static string ErrorResponse(string name, Exception e, string request)
        {
            var err = new ErrorResponse
            {
                Name = name
                ,
                Message = e.Message
                ,
                Exception = e.ToString()
                ,
                Request = request
            };
            return XmlSerialize(err);
        }

        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private XmlUtil() { }

        private class XmlStringReader : System.IO.StringReader
        {
            public XmlStringReader(string s) : base(s) { }

            /// <summary>
            /// The end marker -1 is returned as is; only real characters are checked.
            /// </summary>
            public override int Read()
            {
                var rtn = base.Read();
                if (rtn != -1 && !this.checkValid(rtn))
                {
                    rtn = '?';
                }
                return rtn;
            }

            public override int Read(char[] buffer, int index, int count)
            {
                int rtnCount = base.Read(buffer, index, count);
                // Only the rtnCount characters actually read, from index on, are checked; the rest
                // of the buffer is left alone.
                for (int i = index; i < index + rtnCount; i++)
                {
                    if (!this.checkValid(buffer[i]))
                    {
                        buffer[i] = '?';
                    }
                }
                return rtnCount;
            }
            /// <summary>
            /// Same filtering as the synchronous Read, applied once the awaited base read
            /// completes.
            /// </summary>
            public override async System.Threading.Tasks.Task<int> ReadAsync(char[] buffer, int index, int count)
            {
                int rtnCount = await base.ReadAsync(buffer, index, count);
                for (int i = index; i < index + rtnCount; i++)
                {
                    if (!this.checkValid(buffer[i]))
                    {
                        buffer[i] = '?';
                    }
                }
                return rtnCount;
            }

            public override int ReadBlock(char[] buffer, int index, int count)
            {
                // For a string source one Read already returns every available character up to
                // count, so the filtered Read also serves ReadBlock.
                return this.Read(buffer, index, count);
            }
            public override System.Threading.Tasks.Task<int> ReadBlockAsync(char[] buffer, int index, int count)
            {
                return this.ReadAsync(buffer, index, count);
            }

            public override string ReadLine()
            {
                string rtn = base.ReadLine();
                // Null marks the end of input and passes through; the line break itself is removed
                // by the base reader and never checked.
                if (rtn == null)
                {
                    return null;
                }
                var rtnArray = rtn.ToCharArray();
                for (int i = 0; i < rtnArray.Length; i++)
                {
                    if (!this.checkValid(rtnArray[i]))
                    {
                        rtnArray[i] = '?';
                    }
                }
                return new string(rtnArray);
            }
            public override async System.Threading.Tasks.Task<string> ReadLineAsync()
            {
                string rtn = await base.ReadLineAsync();
                if (rtn == null)
                {
                    return null;
                }
                var rtnArray = rtn.ToCharArray();
                for (int i = 0; i < rtnArray.Length; i++)
                {
                    if (!this.checkValid(rtnArray[i]))
                    {
                        rtnArray[i] = '?';
                    }
                }
                return new string(rtnArray);
            }

            public override string ReadToEnd()
            {
                // The base reader returns an empty string, not null, at the end, so no null check
                // is needed.
                string rtn = base.ReadToEnd();
                var rtnArray = rtn.ToCharArray();
                for (int i = 0; i < rtnArray.Length; i++)
                {
                    if (!this.checkValid(rtnArray[i]))
                    {
                        rtnArray[i] = '?';
                    }
                }
                return new string(rtnArray);
            }
            public override async System.Threading.Tasks.Task<string> ReadToEndAsync()
            {
                string rtn = await base.ReadToEndAsync();
                var rtnArray = rtn.ToCharArray();
                for (int i = 0; i < rtnArray.Length; i++)
                {
                    if (!this.checkValid(rtnArray[i]))
                    {
                        rtnArray[i] = '?';
                    }
                }
                return new string(rtnArray);
            }

            /// <summary>
            /// The allowed set is Char from the XML 1.0 spec. Reads hand over UTF-16 units, so a
            /// value above 0xFFFF never arrives here: such a character comes as the two halves of
            /// a surrogate pair, 0xD800 to 0xDFFF, which are let through for the parser to join.
            /// </summary>
            private bool checkValid(int ch)
            {
                bool rtn = false;
                switch (ch)
                {
                    case 0x9: /* タブ */
                    case 0xA: // 改行
                    case 0xD: // 復帰
                        rtn = true;
                        break;
                    default:
                        // Example: 0x1 and 0xFFFE fall outside every range and become '?', while
                        // 0x20 (space) and 0xE9 pass.
                        if ((ch >= 0x20 && ch <= 0xD7FF) ||
                            (ch >= 0xD800 && ch <= 0xDFFF) ||
                            (ch >= 0xE000 && ch <= 0xFFFD) ||
                            (ch >= 0x10000 && ch <= 0x10FFFF))
                        {
                            rtn = true;
                        }
                        break;
                }
                return rtn;
            }
        }
    }
}
