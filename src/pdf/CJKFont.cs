/*
 * Builds a PDF Type0 font whose only descendant is a CIDFontType0 dictionary, filled from a text
 * resource of lines such as key=value; or key=array(k=>v,...);. A static get or load method
 * creates the font and calls Load, which reads the resource line by line. An include(...) line
 * opens a second embedded resource and builds the code maps from its uni2cid entry, while other
 * keys set the encoding, CIDSystemInfo, descriptor, default width and W array. The include must
 * come after the $cidinfo line and before the $cw line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using org.pdfclown.documents.contents.fonts;
using org.pdfclown.documents;
using org.pdfclown.objects;
using org.pdfclown.util;
using org.pdfclown.util.io;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace MKB2.src.pdf
{
    /// <summary>
    /// Represents a Chinese, Japanese, or Korean font embedded in a document.
    /// </summary>
    public class CJKFont : org.pdfclown.documents.contents.fonts.Font
    {
        /// <summary>
        /// Set on the first Load, so later calls return at once and do not add the dictionary
        /// entries a second time.
        /// </summary>
        private bool loaded;
        private string type;
        private string name;
        private double up;
        private double ut;
        private double dw;
        private string diff;
        private long originalSize;
        private string enc;
        /// <summary>
        /// Entries parsed from the $cidinfo array; the include step later adds the uni2cid map to
        /// it under the key uni2cid.
        /// </summary>
        private Dictionary<object, object> cidinfo;
        private Dictionary<object, object> desc;
        /// <summary>
        /// Widths from the $cw line, keyed as in the resource, before they are mapped through
        /// uni2cid into the W array.
        /// </summary>
        private Dictionary<int, int> cw;

        private string path;
        private PdfDictionary descriptor;
        private Document document;
        /// <summary>
        /// Reverse map from each uni2cid key to its two-byte code; it is shared with the
        /// BBiDictionary stored in codes, whose GetKey looks keys up here.
        /// </summary>
        private Dictionary<object, object> cmap2;

        /// <summary>
        /// The descendant CIDFontType0 dictionary; Load registers it as an indirect object and then
        /// adds DW, CIDSystemInfo, FontDescriptor and W to it.
        /// </summary>
        private PdfDictionary cid0Font;
        /// <summary>
        /// Parsed from the included resource; its keys become the two-byte codes and glyph indexes,
        /// and the $cw step maps width keys through it.
        /// </summary>
        private Dictionary<int, int> uni2cid;

        /// <summary>
        /// When set, Load reads this stream instead of the resource named by path.
        /// </summary>
        private Stream fontInputStream;

        /// <summary>
        /// Loads from the embedded resource named by the resource prefix plus path, so a path p
        /// opens MKB2.resources.cjkfont.p.
        /// </summary>
        public static CJKFont get(Document context, string path)
        {
            CJKFont cfont = new CJKFont(context);
            cfont.path = path;
            cfont.Load();
            return cfont;
        }

        /// <summary>
        /// Loads from an already opened stream; if the stream is null and no path is set, Load
        /// throws its 'No path or input stream' exception, which is what happens when
        /// GetManifestResourceStream finds no such resource.
        /// </summary>
        protected new static CJKFont get(Document context, Stream iss)
        {
            CJKFont cfont = new CJKFont(context);
            cfont.fontInputStream = iss;
            cfont.Load();
            return cfont;
        }

        /// <summary>
        /// Loads a simplified Chinese font.
        /// </summary>
        public static new CJKFont loadChineseSimplified(Document context)
        {
            // Hides the base loader of the same name and reads a fixed embedded resource; the
            // other load methods below follow the same pattern.
            return get(context, Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont.cid0cs.php"));
        }

        /// <summary>
        /// Loads a traditional Chinese font.
        /// </summary>
        public static new CJKFont loadChineseTraditional(Document context)
        {
            return get(context, Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont.cid0ct.php"));
        }

        /// <summary>
        /// Loads a Japanese font.
        /// </summary>
        public static new CJKFont loadJapanese(Document context)
        {
            return get(context, Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont.cid0jp.php"));
        }

        /// <summary>
        /// Loads a Korean font.
        /// </summary>
        public static new CJKFont loadKorean(Document context)
        {
            return get(context, Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont.cid0kr.php"));
        }

        public static CJKFont loadArialUniCid0(Document context)
        {
            return get(context, Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont.arialunicid0.php"));
        }

        /// <summary>
        /// Keeps the document so Load can register the descendant font and the descriptor in its
        /// file.
        /// </summary>
        protected CJKFont(Document context) : base(context)
        {
            this.document = context;
        }

        /// <summary>
        /// Creates the descriptor dictionary on the first call and returns that same instance
        /// afterwards; the $desc step fills it.
        /// </summary>
        protected PdfDictionary getDescriptor()
        {
            if (this.descriptor == null)
            {
                this.descriptor = new PdfDictionary();
            }
            return descriptor;
        }

        protected void onLoad() {}

        /// <summary>
        /// Loads the font.
        /// </summary>
        protected void Load()
        {
            if (this.loaded)
            {
                return;
            }
            this.loaded = true;
            this.symbolic = false;
            // Replaces any existing Type entry and marks the dictionary as a Type0 font; BaseFont
            // is replaced again if an $enc line appears.
            this.BaseDataObject.Remove(PdfName.Type);
            this.BaseDataObject.Add(PdfName.Type, PdfName.Font);
            this.BaseDataObject.Add(PdfName.Subtype, PdfName.Type0);
            this.BaseDataObject.Add(PdfName.BaseFont, new PdfName("ArialUnicodeMS"));

            this.cid0Font = new PdfDictionary();
            this.cid0Font.Add(PdfName.Type, PdfName.Font);
            this.cid0Font.Add(PdfName.Subtype, PdfName.CIDFontType0);
            this.cid0Font.Add(PdfName.BaseFont, new PdfName("ArialUnicodeMS"));
            // Registering makes the CID font an indirect object, so DescendantFonts holds a
            // reference to it rather than the dictionary itself.
            PdfReference cid0FontRef = this.document.File.Register(cid0Font);
            this.BaseDataObject.Add(PdfName.DescendantFonts, new PdfArray(cid0FontRef));

            StreamReader br = null;
            try
            {
                // A path is used only when no stream was given; with neither, loading stops with
                // an exception.
                if(fontInputStream == null && path != null)
                {
                    br = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont." + path));
                }
                else if (fontInputStream != null) {
                    br = new StreamReader(fontInputStream);
                }
                else {
                    throw new Exception("No path or input stream specified for the font.");
                }

                String line = null;
                while ((line = br.ReadLine()) != null)
                {
                	// An include line names another embedded resource by the text between its last
                	// slash and its last quote; of that resource, only the line keyed
                	// $cidinfo['uni2cid'] is used.
                	if (line.StartsWith("include(")) {
                		string inc = parseInclude(line);
                        StreamReader ibr = null;
                		if(fontInputStream == null) {
                            ibr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont." + inc));
                		} else {
                            ibr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("MKB2.resources.cjkfont." + inc));
                        }
                		string iline;
                        while ((iline = ibr.ReadLine()) != null)  {
                            String[] kv = parseLine(iline);
                            if (kv != null && "$cidinfo['uni2cid']".Equals(kv[0])) {
                                // cidinfo must already exist here, so the $cidinfo line has to
                                // come before the include line.
                                uni2cid = new Dictionary<int, int>();
                                cmap2 = new Dictionary<object, object>();
                                cidinfo.Add("uni2cid",uni2cid);
                                parseIntMap(kv[1],uni2cid);

                                this.glyphIndexes = new Dictionary<int, int>();
                                // codes maps each two-byte big-endian code to its key, and cmap2
                                // holds the reverse so the BBiDictionary can resolve a key back to
                                // its bytes.
                                codes = new BBiDictionary<ByteArray,int>(cmap2);

                                foreach(int cid in uni2cid.Keys) {
                                    int code = cid;
                                    // For example, key 19968 (0x4E00) becomes the bytes 0x4E 0x00.
                                    ByteArray bcode = new ByteArray(ConvertUtils.NumberToByteArray(cid, 2, ByteOrderEnum.BigEndian));
                                    if (!codes.ContainsKey(bcode)) {
                                        codes.Add(bcode,code);
                                    }
                                	if (cmap2.ContainsKey(code)) {
                                		cmap2.Remove(code);
                                	}
                                    cmap2.Add(code,bcode);
                                }

                                // Glyph indexes are the identity over the same keys.
                                foreach (int cid in uni2cid.Keys) {
                                    this.glyphIndexes.Add(cid, cid);
                                }
                            }
                        }
                        ibr.Close();
                    }

                    // Every line, including one already handled as an include, is also parsed as
                    // key=value; lines without '=' are skipped.
                    String[] str = parseLine(line);
                    if (str == null)
                    {
                        continue;
                    }
                    string key = str[0];
                    switch (key)
                    {
                        case "$type":
                            this.type = str[1];
                            break;

                        case "$name":
                            this.name = str[1];
                            break;

                        case "$up":
                            this.up = double.Parse(str[1]);
                            break;

                        case "$ut":
                            this.ut = double.Parse(str[1]);
                            break;

                        case "$dw":
                            this.dw = double.Parse(str[1]);
                            // The default width feeds both the DW entry and the W pass, which
                            // leaves out any glyph whose width equals it.
                            this.defaultGlyphWidth = (int)this.dw;
                            cid0Font.Add(new PdfName("DW"),new PdfInteger((int)this.dw));
                            break;

                        case "$diff":
                            this.diff = str[1];
                            break;

                        case "$originalsize":
                            this.originalSize = long.Parse(str[1]);
                            break;

                        case "$enc":
                            this.enc = str[1];
                            // With an encoding, BaseFont becomes ArialUnicodeMS followed by a
                            // hyphen and the encoding name, so enc X gives ArialUnicodeMS-X.
                            this.BaseDataObject.Add(PdfName.Encoding, new PdfName(this.enc));
                            this.BaseDataObject.Remove(PdfName.BaseFont);
                            this.BaseDataObject.Add(PdfName.BaseFont, new PdfName("ArialUnicodeMS-" + enc));
                            break;

                        case "$cidinfo":
                            this.cidinfo = new Dictionary<object,object>();
                            // Each parsed entry goes into CIDSystemInfo as an integer, real or
                            // string, according to the type parseArray gave it.
                            parseArray(str[1], this.cidinfo);
                            PdfDictionary cidsys = new PdfDictionary();
                            foreach (object cikey in this.cidinfo.Keys)
                            {
                                object value = this.cidinfo[cikey];
                                if (value is int)
                                {
                                    cidsys.Add(new PdfName((string)cikey), new PdfInteger((int)value));
                                }
                                else if (value is double)
                                {
                                    cidsys.Add(new PdfName((string)cikey), new PdfReal((double)value));
                                }
                                else
                                {
                                    cidsys.Add(new PdfName((string)cikey), new PdfString((string)value));
                                }
                            }
                            this.cid0Font.Add(PdfName.CIDSystemInfo, cidsys);
                            // Ordering and Registry are written again as strings; both must be
                            // present as quoted values, or the lookup or the cast throws.
                            cidsys.Remove(PdfName.Ordering);
                            cidsys.Add(PdfName.Ordering, new PdfString((string)this.cidinfo["Ordering"]));
                            cidsys.Remove(PdfName.Registry);
                            cidsys.Add(PdfName.Registry, new PdfString((string)this.cidinfo["Registry"]));
                            break;

                        case "$desc":
                            this.desc = new Dictionary<object, object>();
                            parseArray(str[1], this.desc);
                            this.descriptor = this.getDescriptor();
                            this.descriptor.Add(PdfName.Type, PdfName.FontDescriptor);
                            // Flags must have parsed as an integer and FontBBox as a bracketed
                            // list of four integers; a missing key or another type throws.
                            PdfInteger flags = new PdfInteger((int)desc["Flags"]);
                            this.descriptor.Add(PdfName.Flags, flags);
                            int[] bbox = this.parseBBox((string)desc["FontBBox"]);
                            this.descriptor.Add(PdfName.FontBBox, new org.pdfclown.objects.Rectangle(new PointF(bbox[0], bbox[1]), new PointF(bbox[2], bbox[3])).BaseDataObject);
                            // Pairs of PDF name and resource key: even positions hold the name,
                            // odd positions the key looked up in desc.
                            object[] entries = new object[]
                            {PdfName.ItalicAngle, "ItalicAngle", PdfName.Ascent, "Ascent", PdfName.Descent, "Descent",
                                PdfName.Leading, "Leading", PdfName.CapHeight, "CapHeight", new PdfName("XHeight"), "XHeight", PdfName.StemV, "StemV",
                                new PdfName("StemH"), "StemH", new PdfName("AvgWidth"), "AvgWidth", new PdfName("MaxWidth"), "MaxWidth",
                                new PdfName("MissingWidth"), "MissingWidth"
                    };

                    for (int i = 0; i < entries.Length; i += 2)
                    {
                        // Optional metrics are added only when present, and each must have parsed
                        // as an integer for the cast to succeed.
                        if (this.desc.ContainsKey((string)entries[i + 1]))
                        {
                            this.descriptor.Add((PdfName)entries[i], new PdfInteger((int)desc[(string)entries[i + 1]]));
                        }
                    }
                            this.descriptor.Add(PdfName.FontName, new PdfName("ArialUnicodeMS"));
                            // The descriptor is registered as an indirect object and referenced
                            // from the CID font.
                            PdfReference pr = document.File.Register(descriptor);
                            this.cid0Font.Add(PdfName.FontDescriptor, pr);
                            break;

                        case "$cw":
                            this.cw = new Dictionary<int,int>();
                            parseIntMap(str[1], cw);
                            // Widths are copied into glyphWidths before the W array is built from
                            // them.
                            this.glyphWidths = new Dictionary<int,int>(this.cw);

                            // redundant entries in cids
                            Dictionary<int,int> toCids = new Dictionary<int,int>();
                            // Key 0 is skipped. A key found in uni2cid is replaced by its mapped
                            // value, other keys below 256 keep their own value, and those from 256
                            // up are dropped. When two keys map to the same value, whichever is
                            // enumerated last sets its width. uni2cid must already be set, so the
                            // include line has to come before $cw.
                            foreach(int cid in cw.Keys) {
                            	if(cid == 0) {continue;}
                            	int width = cw[cid];
                            	int value = cid;
                            	if (uni2cid.ContainsKey(cid)) {
                            		value = uni2cid[cid];
                            	} else if (value >= 256) {continue;}
                            	if (toCids.ContainsKey(value)) {
                                    toCids.Remove(value);
                                }
                            	toCids.Add(value, width);
                            }
                            List<int> cids = new List<int>();
                            cids.AddRange(toCids.Keys);
                            // Sorting ascending lets adjacent values be merged into ranges.
                            cids.Sort(new CidsComparator());

                            // W is written as first, last, width triples. With default width 1000
                            // and values 10, 11, 12, 20 of widths 500, 500, 600, 600: 10 opens a
                            // run and 11 extends it. At 12 the width changes, so 10 11 500 is
                            // written. 20 is not adjacent, so 12 12 600 is written, and the final
                            // flush writes 20 20 600.
                            PdfArray widths = new PdfArray();
                            int priorValue = -1;
                            int firstCid = -1;
                            int lastCid = -1;
                            foreach(int cid in cids) {
                            	int width = defaultGlyphWidth;
                            	try {
                            		width = toCids[cid];
                            	}catch(Exception e){
                            		Console.WriteLine(e.StackTrace);
                            		continue;
                            	}
                            	// A default-width glyph closes any open run and is itself left
                            	// out, since DW covers it.
                            	if(width == defaultGlyphWidth) {
                            		if(priorValue >= 0) {
                            			widths.Add(new PdfInteger(firstCid));
                                        widths.Add(new PdfInteger(lastCid));
                                        widths.Add(new PdfInteger(priorValue));
                            			firstCid=-1;
                            			lastCid = -1;
                            			priorValue = -1;
                            		}
                            	} else if(width != priorValue || cid > (lastCid + 1)) {
                            		if(priorValue >= 0) {
                            			widths.Add(new PdfInteger(firstCid));
                                        widths.Add(new PdfInteger(lastCid));
                                        widths.Add(new PdfInteger(priorValue));
                            		}
                            		firstCid = cid;
                            		lastCid = cid;
                            		priorValue = width;
                            	} else {
                            		lastCid = cid;
                            	}
                            }
                            // Writes the run still open after the last value.
                            if(firstCid >= 0) {
                                widths.Add(new PdfInteger(firstCid));
                                widths.Add(new PdfInteger(lastCid));
                                widths.Add(new PdfInteger(priorValue));
                            }
                            this.cid0Font.Add(new PdfName("W"), widths);
                            break;
                        }
                }
                br.Close();
                // The base font's Load runs after the dictionaries, code maps and widths have been
                // filled in.
                base.Load();
            }
            catch (IOException e)
            {
                // I/O failures are rethrown inside a general exception that carries the original
                // as its inner exception.
                throw new Exception("caught exception",e);
            }
        }

        /// <summary>
        /// Splits at the first '='. The value is taken between the first and last quote only when a
        /// quote directly follows '='; otherwise it runs up to the first ';' and is trimmed. So
        /// "$dw=1000;" gives ["$dw", "1000"] and "$name='A';" gives ["$name", "A"]. With a space
        /// before the quote, the quotes stay in the value, and an unquoted value needs a ';'.
        /// </summary>
        private String[] parseLine(String line)
        {
            String[] result = new String[2];
            if(!line.Contains("=")) { return null; }
            result[0] = line.Substring(0, line.IndexOf("=")).Trim();
            String val = line.Substring((line.IndexOf("=")+1));
            if (val.ToCharArray()[0] == '\'')
            {
                int start = val.IndexOf("'")+1;
                int end = val.LastIndexOf("'");
                result[1] = val.Substring(start, (end - start)).Trim();
            } else
            {
                result[1] = val.Substring(0, val.IndexOf(";")).Trim();
            }
            return result;
        }

        /// <summary>
        /// Reads array(k=&gt;v, ...) by replacing =&gt; with commas and splitting, so keys and
        /// values alternate and neither may contain a comma. Quoted keys and values lose their
        /// quotes. Unquoted values are stored as an int if possible, else as a double, and are
        /// dropped if neither parses. For example, array('A'=&gt;'x','B'=&gt;2,'C'=&gt;1.5) gives
        /// A="x", B=2, C=1.5. A repeated key makes Add throw.
        /// </summary>
        private void parseArray(String arr, Dictionary<object, object> toMap)
        {
        	string arrContents = arr.Substring("array(".Length, arr.LastIndexOf(")") - "array(".Length);
            var arrvals = arrContents.Replace("=>", ",").Split(new char[] { ',' });
            for(int i = 0; i< arrvals.Length;i+=2) {
                string key = arrvals[i].Trim();
                if (key.StartsWith("\'"))
                {
                    key = key.Substring(1, key.LastIndexOf("\'") - 1);
                }
				string val = arrvals[i+1].Trim();
                if (val.StartsWith("'"))
                {
                    toMap.Add(key, val.Substring(1, val.LastIndexOf("'")-1));
                }
                else
                {
                    try
                    {
                        int intVal = int.Parse(val);
                        toMap.Add(key, intVal);
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            double dblVal = double.Parse(val);
                            toMap.Add(key, dblVal);
                        }
                        catch (Exception ex)
                        {
                            
                        }
                    }
                   
                }
            }
        }

        /// <summary>
        /// Splits the same way as parseArray, but every key and value must parse as an int, so
        /// array(32=&gt;278,33=&gt;300) gives {32: 278, 33: 300}; a repeated key makes Add throw.
        /// </summary>
        private void parseIntMap(String arrStr, Dictionary<int,int> map)
        {
            int len = "array(".Length;
            String[] arrvals = arrStr.Substring(len, arrStr.LastIndexOf(")") - len).Replace("=>",",").Split(new char []{','});
            for(int i=0, l = arrvals.Length; i< l; i+=2)
            {
                map.Add(int.Parse(arrvals[i]), int.Parse(arrvals[i + 1]));
            }
        }

        /// <summary>
        /// Returns the text between the last '/' and the last quote, so include('a/b/name.x');
        /// yields name.x.
        /// </summary>
        private String parseInclude(String line)
        {
			return line.Substring(line.LastIndexOf("/")+1, ((line.LastIndexOf("'"))-line.LastIndexOf("/")-1));
		}

        /// <summary>
        /// Takes the text between '[' and ']', splits it on single spaces and parses the first four
        /// parts, so [-10 -20 300 400] gives {-10, -20, 300, 400}, used as the two corner points.
        /// Extra spaces produce empty parts that fail to parse.
        /// </summary>
        private int[] parseBBox(String bbox)
        {
            String[] minmax = bbox.Substring(bbox.IndexOf("[")+1, bbox.LastIndexOf("]")-bbox.IndexOf("[")-1).Split(new char[]{' '});
            int[] result = new int[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = int.Parse(minmax[i]);
            }
            return result;
        }

        /// <summary>
        /// Creates the descriptor lazily, just as getDescriptor does, on the same field, so both
        /// return one dictionary.
        /// </summary>
        protected override PdfDictionary Descriptor
        {
            get
            {
                if (this.descriptor == null)
                {
                    this.descriptor = new PdfDictionary();
                }
                return this.descriptor;
            }
        }

        protected override void OnLoad()
        {}
    }
}
