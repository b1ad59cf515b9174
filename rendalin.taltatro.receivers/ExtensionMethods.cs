/*
 * Converts receiver descriptors to and from a single XML element whose attributes carry the
 * receiver's identity, its current settings and their allowed ranges and options. Parsing reads
 * every attribute as text, converts numbers with double.Parse and enums with Enum.Parse, and
 * splits list attributes on commas. Writing does the reverse and joins lists with commas. Current
 * values go into a nested ReceiverSettings, while limits and option lists stay on the descriptor.
 * Both methods use the same attribute names, so the output of one can be read by the other.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;

namespace rendalin.taltatro.receivers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns false instead of throwing when any attribute is missing or any value fails to
        /// convert, and in that case aDescriptor is a new default descriptor.
        /// </summary>
        public static bool TryParseReceiverDescriptor(this XElement aXReceiver, out ReceiverDescriptor aDescriptor)
        {
            bool lResult = false;
            // Attribute returns null for an absent name, so .Value then throws and the catch below
            // turns that into a false result, which makes all seventeen attributes required.
            try
            {
                string lId = aXReceiver.Attribute("Id").Value;
                string lName = aXReceiver.Attribute("Name").Value;
                string lRxFrequency = aXReceiver.Attribute("RxFrequency").Value;
                string lMinRxFrequency = aXReceiver.Attribute("MinRxFrequency").Value;
                string lMaxRxFrequency = aXReceiver.Attribute("MaxRxFrequency").Value;
                string lDemodulator = aXReceiver.Attribute("Demodulator").Value;
                string lSupportedDemodulators = aXReceiver.Attribute("SupportedDemodulators").Value;
                string lDemodulatorBW = aXReceiver.Attribute("DemodulatorBW").Value;
                string lMinDemodulatorBW = aXReceiver.Attribute("MinDemodulatorBW").Value;
                string lMaxDemodulatorBW = aXReceiver.Attribute("MaxDemodulatorBW").Value;
                string lAGCMode = aXReceiver.Attribute("AGCMode").Value;
                string lSupportedAGCModes = aXReceiver.Attribute("SupportedAGCModes").Value;
                string lSquelchLevel = aXReceiver.Attribute("SquelchLevel").Value;
                string lMinSquelchLevel = aXReceiver.Attribute("MinSquelchLevel").Value;
                string lMaxSquelchLevel = aXReceiver.Attribute("MaxSquelchLevel").Value;
                string lInput = aXReceiver.Attribute("Input").Value;
                string lSupportedInputs = aXReceiver.Attribute("SupportedInputs").Value;

                // Numbers are parsed with the current culture, as ToXmlStr writes them. A list
                // value "A,B" yields two entries. An empty list attribute yields one empty entry:
                // Enum.Parse rejects it and fails the whole parse, while SupportedInputs keeps it
                // as an empty string.
                ReceiverDescriptor lTmpDescriptor = new ReceiverDescriptor()
                {
                    Id = lId,
                    Name = lName,
                    
                    MinRxFrequency = double.Parse(lMinRxFrequency),
                    MaxRxFrequency = double.Parse(lMaxRxFrequency),

                    SupportedDemodulators = lSupportedDemodulators.Split(',').Select(aDemodStr => (Demodulator)Enum.Parse(typeof(Demodulator), aDemodStr)).ToArray(),
                
                    MinDemodulatorBW = double.Parse(lMinDemodulatorBW), 
                    MaxDemodulatorBW = double.Parse(lMaxDemodulatorBW),
                    
                    SupportedAGCModes = lSupportedAGCModes.Split(',').Select(aAGCStr => (AutomaticGainControlMode)Enum.Parse(typeof(AutomaticGainControlMode), aAGCStr)).ToArray(),
                    
                    MinSquelchLevel = double.Parse(lMinSquelchLevel), 
                    MaxSquelchLevel = double.Parse(lMaxSquelchLevel),

                    SupportedInputs = lSupportedInputs.Split(',').ToList()
                };

                // The current values are stored as read, with no check against the bounds or
                // supported lists parsed above.
                lTmpDescriptor.Settings = new ReceiverSettings()
                {
                    RxFrequency = double.Parse(lRxFrequency),
                    Demodulator = (Demodulator)Enum.Parse(typeof(Demodulator), lDemodulator),
                    DemodulatorBW = double.Parse(lDemodulatorBW),
                    AGCMode = (AutomaticGainControlMode)Enum.Parse(typeof(AutomaticGainControlMode), lAGCMode),
                    SquelchLevel = double.Parse(lSquelchLevel),
                    Input = lInput
                };

                // The output is assigned only after every conversion has succeeded, so a true
                // result never comes with a half-filled descriptor.
                aDescriptor = lTmpDescriptor;
                lResult = true;
            }
            catch
            {
                aDescriptor = new ReceiverDescriptor();
            }
            return lResult;
        }

        /// <summary>
        /// Without a writer, this builds one over a local StringBuilder and returns its text. With
        /// a caller's writer, the element goes to that writer and the returned string is empty,
        /// because the local builder is never written to.
        /// </summary>
        public static string ToXmlStr(this ReceiverDescriptor aDesc, XmlWriter aWriter = null)
        {
            StringBuilder lSB = new StringBuilder();
            if (aWriter == null)
            {
                // Fragment conformance lets a lone element be written without a document wrapper.
                aWriter = XmlWriter.Create(lSB, new XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment });
            }
            aWriter.WriteStartElement("Receiver");
            aWriter.WriteAttributeString("Id", aDesc.Id);
            aWriter.WriteAttributeString("Name", aDesc.Name);
            aWriter.WriteAttributeString("RxFrequency", aDesc.Settings.RxFrequency.ToString());
            aWriter.WriteAttributeString("MinRxFrequency", aDesc.MinRxFrequency.ToString());
            aWriter.WriteAttributeString("MaxRxFrequency", aDesc.MaxRxFrequency.ToString());
            aWriter.WriteAttributeString("Demodulator", aDesc.Settings.Demodulator.ToString());
            // Aggregate has no seed, so an empty list here (or in the AGC modes or inputs below)
            // throws InvalidOperationException. Two entries produce "A,B".
            aWriter.WriteAttributeString("SupportedDemodulators", aDesc.SupportedDemodulators.Select(aDemod => aDemod.ToString()).Aggregate((aLhs, aRhs) => aLhs+','+aRhs));
            aWriter.WriteAttributeString("DemodulatorBW", aDesc.Settings.DemodulatorBW.ToString());
            aWriter.WriteAttributeString("MinDemodulatorBW", aDesc.MinDemodulatorBW.ToString());
            aWriter.WriteAttributeString("MaxDemodulatorBW", aDesc.MaxDemodulatorBW.ToString());
            aWriter.WriteAttributeString("AGCMode", aDesc.Settings.AGCMode.ToString());
            aWriter.WriteAttributeString("SupportedAGCModes", aDesc.SupportedAGCModes.Select(aMode => aMode.ToString()).Aggregate((aLhs, aRhs) => aLhs + ',' + aRhs));
            aWriter.WriteAttributeString("SquelchLevel", aDesc.Settings.SquelchLevel.ToString());
            aWriter.WriteAttributeString("MinSquelchLevel", aDesc.MinSquelchLevel.ToString());
            aWriter.WriteAttributeString("MaxSquelchLevel", aDesc.MaxSquelchLevel.ToString());
            aWriter.WriteAttributeString("Input", aDesc.Settings.Input);
            aWriter.WriteAttributeString("SupportedInputs", aDesc.SupportedInputs.Select(aInput => aInput.ToString()).Aggregate((aLhs, aRhs) => aLhs + ',' + aRhs));

            aWriter.WriteEndElement();
            // Flush pushes buffered output into the StringBuilder before it is read, so the
            // returned text is complete.
            aWriter.Flush();
            return lSB.ToString();
        }
    }
}
