/*
 * Holds the layout of one event type as an ordered list of named fields, each split into
 * subfields, and turns a debug packet's 32-bit data words into text lines against that layout.
 * Fields are added through AddField, which can take a field name and a comment body that
 * USnifferField parses into subfields and display values; AddAttribute can switch the structure to
 * an alternate printing routine that also shows surplus words. Print writes a header line, an
 * optional trace-arbiter system time line, then one line per field with the raw word in hex and
 * the text built by GetFieldDisplay. When the first field is named "systime", it is shown from a
 * timestamp and the remaining fields shift onto the data words, so field j reads word j - 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LdbgParser.Packets;
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Printers;

namespace LdbgParser.Parsers
{
    /// <summary>
    /// Field order is word order: unless the first field is "systime", field i describes
    /// DataArray[i]. The constructor creates Fields empty and the shown methods only append to it.
    /// </summary>
    public class USnifferEventStructure
    {
        public string Name;
        public List<USnifferField> Fields;
        /// <summary>
        /// Set by AddAttribute; when true, Print hands everything after its header line to
        /// GetWithoutSizeCheckString instead of running its own bounded loops.
        /// </summary>
        bool m_IgnoreSizeCheck;

        /// <summary>
        /// This is a substring match, so any attribute text containing ignore_size_check turns the
        /// flag on. Other attribute text is ignored, and nothing here turns the flag off again.
        /// </summary>
        public void AddAttribute(string attribute)
        {
            if (attribute.Contains("ignore_size_check"))
            {
                m_IgnoreSizeCheck = true;
            }
        }
        
        /// <summary>
        /// The comment string goes whole to the USnifferField constructor, which parses subfields
        /// and display values out of it; the new field lands at the end of Fields, after those
        /// already added.
        /// </summary>
        public void AddField(string fieldName, string comment)
        {
            USnifferField field = new USnifferField(fieldName, comment);
            if (field != null)
            {
                this.Fields.Add(field);
            }
        }

        /// <summary>
        /// Appends an already built field; a null argument is dropped silently rather than stored.
        /// </summary>
        public void AddField(USnifferField f)
        {
            if (f != null)
            {
                this.Fields.Add(f);
            } 
        }
        
        public USnifferEventStructure()
        {
            Fields = new List<USnifferField>();
        }

        /// <summary>
        /// Printing routine used when m_IgnoreSizeCheck is set. Unlike Print, it does not drop
        /// surplus data: when there are at least as many data words as fields, every word is
        /// printed, and words past the named fields are labelled "generic". When there are fewer
        /// words than fields, it walks the data words and stops, so trailing fields are left out.
        /// The time prefix on each full-length line comes from printInfo.LastKnownTimestamp here,
        /// not from the packet.
        /// </summary>
        string GetWithoutSizeCheckString(PacketStringBuilderInfo printInfo, bool shortVersion)
        {
            StringBuilder sb = new StringBuilder();
            USnifferField[] fieldArray = this.Fields.ToArray();
            // Equivalent to DataArray.Length >= fieldArray.Length. Example: 3 fields and 5 words
            // take this branch; 3 fields and 2 words go to the else branch.
            if (printInfo.Debugpacket.DataArray.Length - 1 >= fieldArray.Length - 1)
            {
                // Label printed in place of a field name for data words that no field describes.
                string unknown = "generic";
                if (printInfo.Debugpacket.HasTimestamp)
                {
                    // A leading systime field consumes the timestamp rather than a data word, so
                    // field j pairs with DataArray[j - 1]. The Length check keeps an empty
                    // structure from indexing fieldArray[0].
                    if (fieldArray.Length != 0 && fieldArray[0].Name.Equals("systime"))
                    {
                        // The systime line shows the packet timestamp both as 8-digit hex and
                        // through the field's own subfield display.
                        sb.AppendLine("  " + fieldArray[0].Name.PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "     " + fieldArray[0].GetFieldDisplay(printInfo.Debugpacket.Timestamp, printInfo.Config.DevtracePath));
                        PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                        // Declared outside the loop so the generic loop below resumes at the first
                        // word no field claimed. Example: 3 fields and 5 words: fields 1 and 2
                        // print words 0 and 1, j leaves at 3, and the generic loop prints words 2,
                        // 3 and 4.
                        int j = 1;
                        for (; j < fieldArray.Length; j++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                            else
                                sb.AppendLine(" \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                        }

                        // Data words past the last named field are still printed as raw hex under
                        // the "generic" label. The index still uses j - 1, so the loop runs one
                        // past the data length to reach the word at the last index.
                        for (; j < printInfo.Debugpacket.DataArray.Length + 1; j++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8"));
                            else
                                sb.AppendLine(" \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8"));
                        }

                    }
                    else
                    {
                        // The structure has no systime field here, so a systime line is built from
                        // the packet timestamp in hex plus the last known timestamp, and every
                        // field, the first included, maps straight to DataArray[i].
                        sb.AppendLine("  " + "systime".PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "   systime " +
                                      printInfo.LastKnownTimestamp.GetTimestampInMsecString() + ",");
                        PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                        // Shared index: after the field loop it equals the field count, which is
                        // where the generic words begin. Example: 2 fields and 4 words print words
                        // 0 and 1 named, and words 2 and 3 as generic.
                        int i = 0;
                        for (; i < fieldArray.Length; i++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name.PadRight(25) + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                            else
                                sb.AppendLine(" \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                            
                        }

                        // Runs to DataArray.Length rather than Length + 1 because here the loop
                        // index and the word index are the same.
                        for (; i < printInfo.Debugpacket.DataArray.Length; i++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8"));
                            else
                                sb.AppendLine(" \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8"));
                        }
                    }
                }
                else
                {
                    //Do no timestamp stuff
                    if (fieldArray.Length != 0 && fieldArray[0].Name.Equals("systime"))
                    {
                        // Same layout as the timestamped systime branch, field j against word j -
                        // 1, with the systime line still built from Debugpacket.Timestamp.
                        sb.AppendLine("  " + fieldArray[0].Name.PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "     " + fieldArray[0].GetFieldDisplay(printInfo.Debugpacket.Timestamp, printInfo.Config.DevtracePath));
                        PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                        int j = 1;
                        for (; j < fieldArray.Length; j++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                            else
                                sb.AppendLine(" \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                        }

                        for (; j < printInfo.Debugpacket.DataArray.Length + 1; j++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8"));
                            else
                                sb.AppendLine(" \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8"));

                        }

                        return sb.ToString();
                    }
                    // The systime branch above returns early, so this runs only when the first
                    // field is not "systime", and fields and data words line up one to one.
                    PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                    // Unlike the timestamped case, no systime line is written before the fields;
                    // when there are no surplus words, the generic loop below runs zero times.
                    int i = 0;
                    for (; i < fieldArray.Length; i++)
                    {
                        if (!shortVersion)
                            sb.AppendLine(" " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                        else
                            sb.AppendLine(" \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                    }

                    for (; i < printInfo.Debugpacket.DataArray.Length; i++)
                    {
                        if (!shortVersion)
                            sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8"));
                        else
                            sb.AppendLine(" \t" + unknown.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8"));
                    }

                }
            }
            else
            {
                // Reached only when there are fewer data words than fields, so fieldArray holds at
                // least one entry and no length check is needed before fieldArray[0]. The loops
                // below are driven by the data length, so fields past the last word are not
                // printed.
                if (printInfo.Debugpacket.HasTimestamp)
                {
                    // k + 1 stays below fieldArray.Length because DataArray.Length is smaller.
                    // Example: 5 fields and 3 words print fields 1 to 3 against words 0 to 2 and
                    // skip field 4.
                    if (fieldArray[0].Name.Equals("systime"))
                    {
                        sb.AppendLine("  " + fieldArray[0].Name.PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "     " + fieldArray[0].GetFieldDisplay(printInfo.Debugpacket.Timestamp, printInfo.Config.DevtracePath));
                        PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                        for (int k = 0; k < printInfo.Debugpacket.DataArray.Length; k++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[k + 1].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[k].ToString("x8") + " \t" + fieldArray[k + 1].GetFieldDisplay(printInfo.Debugpacket.DataArray[k], printInfo.Config.DevtracePath));
                            else
                                sb.AppendLine(" \t" + fieldArray[k + 1].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[k].ToString("x8") + " \t" + fieldArray[k + 1].GetFieldDisplay(printInfo.Debugpacket.DataArray[k], printInfo.Config.DevtracePath));
                        }
                    }
                    else
                    {
                        // Same synthetic systime line as in the first branch; fields are then
                        // taken one per word starting from index 0.
                        sb.AppendLine("  " + "systime".PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "   systime " +
                                      printInfo.LastKnownTimestamp.GetTimestampInMsecString() + ",");
                        PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                        for (int l = 0; l < printInfo.Debugpacket.DataArray.Length; l++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name.PadRight(25) + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[l].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[l].ToString("x8") + " \t" + fieldArray[l].GetFieldDisplay(printInfo.Debugpacket.DataArray[l], printInfo.Config.DevtracePath));
                            else
                                sb.AppendLine(" \t" + fieldArray[l].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[l].ToString("x8") + " \t" + fieldArray[l].GetFieldDisplay(printInfo.Debugpacket.DataArray[l], printInfo.Config.DevtracePath));
                        }
                    }
                }
                else if (fieldArray[0].Name.Equals("systime"))
                {
                    // Without a timestamp, this branch still prints the systime line from
                    // Debugpacket.Timestamp and shifts the fields by one against the words,
                    // matching the timestamped case.
                    sb.AppendLine("  " + fieldArray[0].Name.PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "     " + fieldArray[0].GetFieldDisplay(printInfo.Debugpacket.Timestamp, printInfo.Config.DevtracePath));
                    PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                    for (int j = 0; j < printInfo.Debugpacket.DataArray.Length; j++)
                    {
                        if (!shortVersion)
                            sb.AppendLine("  " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[j + 1].Name.PadRight(30) + " 0x" +
                                          printInfo.Debugpacket.DataArray[j].ToString("x8") + " \t" + fieldArray[j + 1].GetFieldDisplay(printInfo.Debugpacket.DataArray[j], printInfo.Config.DevtracePath));
                        else
                            sb.AppendLine(" \t" + fieldArray[j + 1].Name.PadRight(30) + " 0x" +
                                          printInfo.Debugpacket.DataArray[j].ToString("x8") + " \t" + fieldArray[j + 1].GetFieldDisplay(printInfo.Debugpacket.DataArray[j], printInfo.Config.DevtracePath));
                    }
                }
                else
                {
                    // Neither a systime line nor generic words appear here: each word is shown
                    // under the field with the same index.
                    PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                    for (int j = 0; j < printInfo.Debugpacket.DataArray.Length; j++)
                    {
                        if (!shortVersion)
                            sb.AppendLine(" " + Name + " " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + " \t" + fieldArray[j].Name.PadRight(30) + " 0x" +
                                          printInfo.Debugpacket.DataArray[j].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j], printInfo.Config.DevtracePath));
                        else
                            sb.AppendLine(" \t" + fieldArray[j].Name.PadRight(30) + " 0x" +
                                          printInfo.Debugpacket.DataArray[j].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j], printInfo.Config.DevtracePath));
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the text for one packet: a header line, then the field lines. Its own paths never
        /// read past either array: with a leading systime field they stop at the shorter of the
        /// two, and otherwise they print nothing below the header when the packet carries more
        /// words than there are fields. shortVersion drops the structure name and time prefix from
        /// each field line.
        /// </summary>
        internal string Print(PacketStringBuilderInfo printInfo, string sourceName, bool shortVersion)
        {
            StringBuilder sb = new StringBuilder();
            // GetLdbgPrintName is appended with no separator and adds nothing for packets that are
            // not a WifiDebugPacket, so the header is then just source and structure name.
            sb.AppendLine(sourceName + " " + Name + GetLdbgPrintName(printInfo.Debugpacket));
            USnifferField[] fieldArray = Fields.ToArray();
            // The alternate routine checks for a structure with no fields before indexing
            // fieldArray[0]. The guarded path below checks the length first.
            if (m_IgnoreSizeCheck)
            {
                // The alternate routine's text follows the header line, which is already written.
                sb.Append(GetWithoutSizeCheckString(printInfo, shortVersion));
                return sb.ToString();
            }

            // With a timestamp, both the systime value and each field line's time prefix come from
            // the packet's own Timestamp.
            if (printInfo.Debugpacket.HasTimestamp)
            {
                //We have to worry about overflowing the end of the dataArray when printing each of our fields
                if (fieldArray.Length != 0 && fieldArray[0].Name.Equals("systime"))
                {
                    // Example: 4 fields and 2 words give Math.Min(4, 3) = 3, so fields 1 and 2
                    // print words 0 and 1, and field 3 is dropped. 2 fields and 5 words give 2, so
                    // only word 0 is printed and the other four are not shown at all.
                    int minFieldLength = Math.Min(fieldArray.Length, printInfo.Debugpacket.DataArray.Length+1);
                    sb.AppendLine("  " + fieldArray[0].Name.PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "     " + fieldArray[0].GetFieldDisplay(printInfo.Debugpacket.Timestamp, printInfo.Config.DevtracePath));
                    PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                    for (int j = 1; j < minFieldLength; j++)
                    {
                        if (!shortVersion)
                            sb.AppendLine("  " + Name + " " + printInfo.Debugpacket.Timestamp.GetTimestampInMsecString() + " \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                        else
                            sb.AppendLine(" \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                    }
                }
                else
                {
                    // With surplus words and no systime field, only the header is returned. Equal
                    // counts or fewer words still print, and fields past the last word are
                    // skipped. This check also yields a bare header for an empty Fields list
                    // whenever the packet has any data.
                    if (printInfo.Debugpacket.DataArray.Length > fieldArray.Length)
                    {
                        return sb.ToString();
                    }
                    else
                    {
                        // A synthetic systime line built from the packet timestamp, written
                        // because the structure has no systime field of its own.
                        sb.AppendLine("  " + "systime".PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "   systime " +
                        printInfo.Debugpacket.Timestamp.GetTimestampInMsecString() + ",");
                        PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                        for (int i = 0; i < printInfo.Debugpacket.DataArray.Length; i++)
                        {
                            if (!shortVersion)
                                sb.AppendLine("  " + Name.PadRight(25) + " " + printInfo.Debugpacket.Timestamp.GetTimestampInMsecString() + " \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                            else
                                sb.AppendLine(" \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                        }
                    }
                }
                            
            }
            else
            {
                //We have to worry about overflowing the end of the dataArray when printing each of our fields
                if (fieldArray.Length != 0  &&  fieldArray[0].Name.Equals("systime"))
                {
                    // Same bound as in the timestamped case: at most DataArray.Length + 1 fields
                    // are shown, the extra one being systime.
                    int minFieldLength = Math.Min(fieldArray.Length, printInfo.Debugpacket.DataArray.Length + 1);
                    // Without a packet timestamp, the systime field is shown from
                    // printInfo.LastKnownTimestamp, while the field lines below still take their
                    // time prefix from Debugpacket.Timestamp.
                    sb.AppendLine("  " + fieldArray[0].Name.PadRight(25) + "0x" + printInfo.LastKnownTimestamp.ToString("x8") + "     " + fieldArray[0].GetFieldDisplay(printInfo.LastKnownTimestamp, printInfo.Config.DevtracePath));
                    PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                    for (int j = 1; j < minFieldLength; j++)
                    {
                        if (!shortVersion)
                            sb.AppendLine("  " + Name + " " + printInfo.Debugpacket.Timestamp.GetTimestampInMsecString() + " \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                        else
                            sb.AppendLine(" \t" + fieldArray[j].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[j - 1].ToString("x8") + " \t" + fieldArray[j].GetFieldDisplay(printInfo.Debugpacket.DataArray[j - 1], printInfo.Config.DevtracePath));
                    }
                }
                else
                {
                    // Same surplus check as above; when it passes, no systime line is written at
                    // all, only the trace-arbiter line and the field lines.
                    if (printInfo.Debugpacket.DataArray.Length > fieldArray.Length)
                    {
                        return sb.ToString();
                    }
                    else
                    {
                        PrintTraceArbiterSystemTimeString(sb, printInfo.Debugpacket);
                        for (int i = 0; i < printInfo.Debugpacket.DataArray.Length; i++)
                        {
                            if (!shortVersion)
                                sb.AppendLine(" " + Name + " " + printInfo.Debugpacket.Timestamp.GetTimestampInMsecString() + " \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                            else
                                sb.AppendLine(" \t" + fieldArray[i].Name.PadRight(30) + " 0x" + printInfo.Debugpacket.DataArray[i].ToString("x8") + " \t" + fieldArray[i].GetFieldDisplay(printInfo.Debugpacket.DataArray[i], printInfo.Config.DevtracePath));
                        }
                    }
                }

            }
            return  sb.ToString();
        }

        /// <summary>
        /// Wifi packets supply their own suffix for the header line; every other packet type gets
        /// String.Empty.
        /// </summary>
        private string GetLdbgPrintName(IDebugPacket debugPacket)
        {
            if (debugPacket is WifiDebugPacket dp)
            {
                return dp.GetLdbgPrintName();
            }
            return String.Empty;
        }

        /// <summary>
        /// Delegates to TraceArbiterDebugPrinter; the caller below treats a null or empty result as
        /// no time to print.
        /// </summary>
        private string GetTraceArbiterSystemTimeString(IDebugPacket usnifferDebugPacket) {
            return TraceArbiterDebugPrinter.GetTraceArbiterSystemTimeString(usnifferDebugPacket);
        }

        /// <summary>
        /// Each path that prints fields calls this right after its systime line, or in its place
        /// when there is none, so the arbiter time sits between the header and the field lines.
        /// Null or empty text adds no blank line.
        /// </summary>
        private void PrintTraceArbiterSystemTimeString(StringBuilder builder, IDebugPacket usnifferDebugPacket) {
            string systemTimeString = GetTraceArbiterSystemTimeString(usnifferDebugPacket);
            if (string.IsNullOrEmpty(systemTimeString))
            {
                return;
            }
            builder.AppendLine(systemTimeString);
        }


    }

    /// <summary>
    /// One field of an event: a 32-bit word whose text is built from its subfields, which the
    /// constructor parses once from the comment body.
    /// </summary>
    public class USnifferField
    {
        public string Name;
        public List<USnifferSubfield> Subfields;
        private bool m_ContainsConditionalSubfield;

        /// <summary>
        /// True when the body contains an '=' with a ':' somewhere after it; the pattern is not
        /// anchored, so the pair may sit anywhere in the string. Example: "a=1:b" matches, while
        /// "a:b=1" does not.
        /// </summary>
        private bool CheckConditionalSubfieldPresence(string stringBody)
        {
            return Regex.IsMatch(stringBody, "(.*=.*):");
        }


        /// <summary>
        /// Parses a body of the form list@display@display: leading '/' and '@' characters are
        /// trimmed, the text before the first '@' is split on commas into subfields, and each later
        /// '@' segment is offered to every subfield. Example: "//A,B@X@Y" trims to "A,B@X@Y", gives
        /// subfields built from "A" and "B", and each of them receives "X" and then "Y".
        /// </summary>
        public USnifferField(string fieldName, string stringBody)
        {
           
            // Checked on the untrimmed body, before the leading characters are removed.
            m_ContainsConditionalSubfield = CheckConditionalSubfieldPresence(stringBody);
            Subfields = new List<USnifferSubfield>();
            Name = fieldName;
            //delimit the string
            char[] charsToTrim = {'/', '@'};
            // TrimStart removes any run of these characters in any mix, so in a body such as
            // "/@A@X" the text "A" is read as the subfield list.
            stringBody = stringBody.TrimStart(charsToTrim);
            string[] main_strings = stringBody.Split('@');
            
            //the first element in the split is the subfield list
            foreach (string sub in main_strings[0].Split(','))
            {
                //split up the subfield list
                USnifferSubfield s = new USnifferSubfield(sub);
                // Only subfields that come out of parsing with a non-null Name are kept;
                // GetFieldDisplay calls Equals on these names when it resolves conditional
                // subfields.
                if (s.Name != null)
                {
                    Subfields.Add(s);    
                }
                
            }
            if (main_strings.Length > 1)
            {
                //The rest of the elements are the display values
                for (int i = 1; i < main_strings.Length; i++)
                {
                    // Display segments go to all subfields alike, in the order they appear; which
                    // one applies is left to AddDisplayVals.
                    string display = main_strings[i];
                    foreach (USnifferSubfield s in Subfields)
                    {
                        s.AddDisplayVals(display);
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the display of every subfield of val in list order. A subfield that depends
        /// on another is given that subfield's value, extracted from the same word. If no subfield
        /// has the name in ConditionalOnSubfieldName, the dependent one adds no text, and if
        /// several share that name it is printed once for each.
        /// </summary>
        public string GetFieldDisplay(uint val, string devTracePath)
        {
            StringBuilder sb = new StringBuilder();
            foreach (USnifferSubfield s in Subfields)
            {
                //If the subfield has a conditional display that depends on another subfield, we need to print it
                //differently, passing the value for the subfield it is conditional's value
                if (s.IsConditionalOnOtherSubfield)
                {
                    //Find the subfield it is conditional on and pass this into the function
                    foreach (USnifferSubfield s2 in Subfields)
                    {
                        if (s2.Name.Equals(s.ConditionalOnSubfieldName))
                        {
                            // Conditional output gets a leading space here, while plain subfield
                            // output is appended exactly as returned.
                            sb.Append(" " + s.GetSubfieldDisplayWithConditionalStatement(val,s2.GetSubfieldVal(val), devTracePath));
                        }
                    }
                }
                else
                {
                    sb.Append(s.GetSubfieldDisplay(val, devTracePath));    
                }
                
            }

            return sb.ToString();
        }

        public void Print(StreamWriter w)
        { 
            
        }
    }
}
