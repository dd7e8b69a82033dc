/*
 * Checks that the built GardeVik.exe embeds the HTML pages from the source tree, byte for byte.
 * HtmlResources reads the PE headers of the exe file, maps RVAs to file offsets through the
 * section table, and walks the resource tree to collect every type-23 entry under its string name.
 * The test finds the pages folder by climbing up from the test binaries and compares each resource
 * with the file of the same name in lower case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace GardeVik.Tests
{
    public class PageResourceTests
    {
        /// <summary>
        /// The Win32 resources of type HTML (23) in a PE file, by name: the tree under the
        /// resource directory is type, name, language, then the data entry.
        /// </summary>
        private static Dictionary<string, byte[]> HtmlResources(byte[] pe)
        {
            // e_lfanew at 0x3C gives the file offset of the "PE\0\0" signature.
            int iHeader = BitConverter.ToInt32(pe, 0x3C);
            int iSections = BitConverter.ToUInt16(pe, iHeader + 6);
            // The optional header follows the 4-byte signature and the 20-byte COFF header.
            int iOptional = iHeader + 24;
            // Magic 0x20B marks PE32+, whose data directories start 112 bytes in; otherwise they
            // start 96 bytes in.
            int iDirectories = iOptional + (BitConverter.ToUInt16(pe, iOptional) == 0x20B ? 112 : 96);
            // The section table follows the optional header, whose size is stored at COFF offset
            // 20.
            int iSectionTable = iOptional + BitConverter.ToUInt16(pe, iHeader + 20);
            Func<int, int> offset = iRva =>
            {
                for (int i = 0; i < iSections; i++)
                {
                    int iSection = iSectionTable + i * 40;
                    int iAddress = BitConverter.ToInt32(pe, iSection + 12);
                    // A section covers an RVA if the RVA lies below the larger of VirtualSize (+8)
                    // and SizeOfRawData (+16).
                    if (iRva >= iAddress && iRva < iAddress + Math.Max(BitConverter.ToInt32(pe, iSection + 8), BitConverter.ToInt32(pe, iSection + 16)))
                    {
                        // For example, RVA 0x3010 in a section at 0x3000 whose raw data starts at
                        // 0x1400 maps to file offset 0x1410.
                        return iRva - iAddress + BitConverter.ToInt32(pe, iSection + 20);
                    }
                }
                throw new InvalidDataException("RVA outside the sections");
            };
            // Data directory 2, at 8 bytes per entry, holds the RVA of the resource table.
            int iRoot = offset(BitConverter.ToInt32(pe, iDirectories + 2 * 8));
            Func<int, List<KeyValuePair<int, int>>> entries = iDirectory =>
            {
                List<KeyValuePair<int, int>> list = new List<KeyValuePair<int, int>>();
                // Named entries are counted at +12 and ID entries at +14, and they follow the
                // 16-byte header at 8 bytes each.
                int iCount = BitConverter.ToUInt16(pe, iDirectory + 12) + BitConverter.ToUInt16(pe, iDirectory + 14);
                for (int i = 0; i < iCount; i++)
                {
                    // Clearing the high bit, which flags a subdirectory, leaves an offset relative
                    // to the resource root.
                    list.Add(new KeyValuePair<int, int>(BitConverter.ToInt32(pe, iDirectory + 16 + i * 8), BitConverter.ToInt32(pe, iDirectory + 20 + i * 8) & 0x7FFFFFFF));
                }
                return list;
            };
            Dictionary<string, byte[]> pages = new Dictionary<string, byte[]>();
            foreach (KeyValuePair<int, int> type in entries(iRoot))
            {
                if (type.Key != 23)
                {
                    continue;
                }
                foreach (KeyValuePair<int, int> name in entries(iRoot + type.Value))
                {
                    // A named entry's high bit is set, and its low bits give the offset of a
                    // length-prefixed UTF-16 string.
                    int iName = iRoot + (name.Key & 0x7FFFFFFF);
                    // The prefix counts characters, so it is doubled to give bytes.
                    string strName = Encoding.Unicode.GetString(pe, iName + 2, BitConverter.ToUInt16(pe, iName) * 2);
                    // Only the first language entry is read; its value is the offset of a data
                    // entry holding the RVA (+0) and size (+4).
                    int iData = iRoot + entries(iRoot + name.Value)[0].Value;
                    byte[] data = new byte[BitConverter.ToInt32(pe, iData + 4)];
                    Array.Copy(pe, offset(BitConverter.ToInt32(pe, iData)), data, 0, data.Length);
                    pages[strName] = data;
                }
            }
            return pages;
        }

        [Fact]
        public void ExeHoldsThePagesAsHtmlResources()
        {
            string strBin = Path.GetDirectoryName(new Uri(typeof(PageResourceTests).Assembly.CodeBase).LocalPath);
            string strPages = strBin;
            // If no ancestor holds the folder, GetDirectoryName returns null past the root and
            // Path.Combine throws.
            while (!Directory.Exists(Path.Combine(strPages, "001_GardeVik", "pages")))
            {
                strPages = Path.GetDirectoryName(strPages);
            }
            strPages = Path.Combine(strPages, "001_GardeVik", "pages");

            Dictionary<string, byte[]> resources = HtmlResources(File.ReadAllBytes(Path.Combine(strBin, "GardeVik.exe")));
            // The sorted set makes the comparison ignore the order of the resource directory.
            Assert.Equal(new[] { "AH_MAIN.HTM", "AH_NOTIFY.HTM", "AH_REGISTER.HTM", "AH_SCAN.HTM" }, new SortedSet<string>(resources.Keys));
            foreach (string strPage in resources.Keys)
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(strPages, strPage.ToLowerInvariant())), resources[strPage]);
            }
        }
    }
}
