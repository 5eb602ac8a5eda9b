/*
 * Saves a BoardSuite's per-board settings to XML and loads them back into the same suite. Saving
 * goes through SuiteDocument, which nests one Board element per board, each built by the *Element
 * helpers for the mouse, joystick, finger, emulation-mode and user-info sections. Loading looks up
 * the same element names and reads them with the Read* helpers. Loading never creates boards: the
 * nth Board element overwrites sections of the suite's nth existing board. Each section is read in
 * its own try block, so one bad section is logged and skipped while the rest still load. Numeric
 * and boolean attributes go through XmlElementExtensions, which formats and parses with the
 * invariant culture.
 */
using System;
using System.Xml;
using System.Windows;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using NLog;
using SolvoMex.Base;
using SolvoMex.Net.Board;

namespace ElraRia
{
    /// <summary>
    /// Save and Load both act on the suite given to the constructor. SuiteDocument and BoardElement
    /// are public and serialize whatever suite or board is passed to them.
    /// </summary>
    public class BoardXmlDocument
    {
        private BoardSuite suite;

        public BoardXmlDocument(BoardSuite suite)
        {
            this.suite = suite;
        }

        /// <summary>
        /// Serializes the suite's state at call time and writes it to the stream, including the XML
        /// declaration that SuiteDocument inserts.
        /// </summary>
        public void Save(System.IO.Stream stream)
        {
            XmlDocument doc = SuiteDocument(suite);
            doc.Save(stream);
        }

        /// <summary>
        /// Board elements are matched to boards by position only: the first Board element updates
        /// suite.Boards[0], the second updates suite.Boards[1], and so on.
        /// </summary>
        public void Load(System.IO.Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the parser from fetching external DTDs or entities that the
            // input refers to.
            doc.XmlResolver = null;
            doc.Load(stream);
            // If the root is not named Boards, suiteNode is null and the next line throws out of
            // Load before any board is changed.
            XmlNode suiteNode = doc.SelectSingleNode("Boards");
            XmlNodeList boardNodes = suiteNode.SelectNodes("Board");
            int index = 0;
            foreach (XmlNode boardNode in boardNodes)
            {
                // This lookup sits outside the per-section try blocks. Any exception it raises
                // leaves Load uncaught, after the earlier boards were already updated.
                BoardItem board = suite.Boards[index];
                // Each property is assigned only after its reader returns, so a failed section
                // keeps the board's previous value. A missing element arrives as null, fails on
                // its first attribute read, and lands in the catch below.
                try
                {
                    XmlNode mouseSetupNode = boardNode.SelectSingleNode("MouseSetup");
                    board.MouseSetup = ReadMouseSetup(mouseSetupNode as XmlElement);
                }
                catch (Exception ex)
                {
                    logger.Error("Error while reading mouse setup " + ex.TraceMessage());
                }
                try
                {
                    XmlNode joystickSetupNode = boardNode.SelectSingleNode("JoystickSetup");
                    board.JoystickSetup = ReadJoystickSetup(joystickSetupNode as XmlElement);
                }
                catch (Exception ex)
                {
                    logger.Error("Error while reading joystick setup " + ex.TraceMessage());
                }
                try
                {
                    XmlNode fingerSetupNode = boardNode.SelectSingleNode("FingerSetup");
                    board.FingerSetup = ReadFingerSetup(fingerSetupNode as XmlElement);
                }
                catch (Exception ex)
                {
                    logger.Error("Error while reading finger setup " + ex.TraceMessage());
                    
                }
                try
                {
                    XmlNode modesNode = boardNode.SelectSingleNode("EmulationModes");
                    board.EmulationModes = ReadEmulationModes(modesNode as XmlElement);
                }
                catch (Exception ex)
                {
                    logger.Error("Error while reading emulation modes " + ex.TraceMessage());
                }
                try
                {
                    XmlNode userInfoNode = boardNode.SelectSingleNode("UserInfo");
                    board.UserInfo = ReadUserInfo(userInfoNode as XmlElement);
                }
                catch (Exception ex)
                {
                    logger.Error("Error while reading userInfo " + ex.TraceMessage());
                }
                // The index advances even when sections fail, which keeps each later Board element
                // aligned with its board.
                index++;
            }
        }

        /// <summary>
        /// An unknown or missing Mode does not fail the section, because TryParse leaves mode at
        /// the enum's default value. A missing AxisMotionLinks child does fail it, since
        /// SelectNodes is then called on null. Links keep their file order.
        /// </summary>
        private SolvoMex.Net.Board.IMouseSetup ReadMouseSetup(XmlElement elem)
        {
            MouseSetup mouseSetup = new MouseSetup();
            string modeEnum = elem.GetAttribute("Mode");
            MouseMode mode;
            Enum.TryParse<MouseMode>(modeEnum, out mode);
            mouseSetup.Mode = mode;
            XmlNode axisMotionLinksNode = elem.SelectSingleNode("AxisMotionLinks");
            List<BoardMotionLink> axisMotionLinks = new List<BoardMotionLink>();
            foreach (XmlNode axisMotionLinkNode in axisMotionLinksNode.SelectNodes("AxisMotionLink"))
            {
                BoardMotionLink axisMotionLink = ReadAxisMotionLink(axisMotionLinkNode as XmlElement);
                axisMotionLinks.Add(axisMotionLink);
            }
            mouseSetup.AxisMotionLinks = axisMotionLinks;
            return mouseSetup;
        }

        /// <summary>
        /// Reads links the same way as the mouse setup, without a mode. An empty AxisMotionLinks
        /// element gives an empty list, not null.
        /// </summary>
        private SolvoMex.Net.Board.IJoystickSetup ReadJoystickSetup(XmlElement elem)
        {
            JoystickSetup joystickSetup = new JoystickSetup();
            XmlNode axisMotionLinksNode = elem.SelectSingleNode("AxisMotionLinks");
            List<BoardMotionLink> axisMotionLinks = new List<BoardMotionLink>();
            foreach (XmlNode axisMotionLinkNode in axisMotionLinksNode.SelectNodes("AxisMotionLink"))
            {
                BoardMotionLink axisMotionLink = ReadAxisMotionLink(axisMotionLinkNode as XmlElement);
                axisMotionLinks.Add(axisMotionLink);
            }
            joystickSetup.AxisMotionLinks = axisMotionLinks;
            return joystickSetup;
        }

        /// <summary>
        /// A missing SensorTriggerLinks child throws, and Load then keeps the board's old finger
        /// setup.
        /// </summary>
        private SolvoMex.Net.Board.IFingerSetup ReadFingerSetup(XmlElement elem)
        {
            FingerSetup fingerSetup = new FingerSetup();
            XmlNode sensorTriggerLinksNode = elem.SelectSingleNode("SensorTriggerLinks");
            List<SensorTriggerLink> sensorTriggerLinks = new List<SensorTriggerLink>();
            foreach (XmlElement sensorTriggerLinkNode in sensorTriggerLinksNode.SelectNodes("SensorTriggerLink"))
            {
                SensorTriggerLink sensorTriggerLink = ReadSensorTriggerLink(sensorTriggerLinkNode);
                sensorTriggerLinks.Add(sensorTriggerLink);
            }
            fingerSetup.Sensors = sensorTriggerLinks;
            return fingerSetup;
        }

        /// <summary>
        /// All four attributes are required, and a missing or unparsable one throws. That failure
        /// discards the whole enclosing setup section in Load, not just this link. RealAxis text is
        /// decoded by the Vector3fEncoder counterpart of the Encode call used on save.
        /// </summary>
        private BoardMotionLink ReadAxisMotionLink(XmlElement elem)
        {
            return new BoardMotionLink
            {
                IsEnabled = elem.GetBoolAttribute("IsEnabled"),
                RealAxis = Vector3fEncoder.Parse(elem.GetAttribute("RealAxis")),
                VirtualAxis = elem.GetByteAttribute("VirtualAxis"),
                Factor = elem.GetFloatAttribute("Factor")
            };
        }

        /// <summary>
        /// Target must exactly name a KeyTarget member, as ToString writes it on save. Enum.Parse
        /// throws on anything else, whereas the Mode, position and orientation readers fall back to
        /// a default. Limit is the only optional attribute: missing, non-numeric or out-of-range
        /// text such as "300" becomes 0.
        /// </summary>
        private KeyTrigger ReadKeyTrigger(XmlElement elem)
        {
            return new KeyTrigger
            {
                IsEnabled = elem.GetBoolAttribute("IsEnabled"),
                Target = (KeyTarget)Enum.Parse(typeof(KeyTarget), elem.GetAttribute("Target")),
                Limit = elem.GetByteAttribute("Limit", 0),
                MinValue = elem.GetFloatAttribute("MinValue"),
                MaxValue = elem.GetFloatAttribute("MaxValue"),
                Keys = KeySetEncoder.Parse(elem.GetAttribute("Keys"))
            };
        }

        /// <summary>
        /// Needs three child elements: SensorDescriptor, PrimaryTrigger and SecondaryTrigger. If
        /// any is absent, its null element throws on the first attribute read, and the whole finger
        /// setup fails in Load, not just this link.
        /// </summary>
        private SensorTriggerLink ReadSensorTriggerLink(XmlElement elem)
        {
            SensorTriggerLink link = new SensorTriggerLink();
            XmlElement sensorDescriptorNode = elem.SelectSingleNode("SensorDescriptor") as XmlElement;
            link.Info = new SensorDescriptor
            {
                MinValue = sensorDescriptorNode.GetFloatAttribute("MinValue"),
                MaxValue = sensorDescriptorNode.GetFloatAttribute("MaxValue"),
                HysteresisValue = sensorDescriptorNode.GetFloatAttribute("HysteresisValue"),
                ConfidenceTime = sensorDescriptorNode.GetFloatAttribute("ConfidenceTime"),
                FilterFactor = sensorDescriptorNode.GetFloatAttribute("FilterFactor"),
                Tag = sensorDescriptorNode.GetByteAttribute("Tag")
            };
            XmlElement primaryTriggerElement = elem.SelectSingleNode("PrimaryTrigger") as XmlElement;
            link.PrimaryTrigger = ReadKeyTrigger(primaryTriggerElement);
            XmlElement secondaryTriggerElement = elem.SelectSingleNode("SecondaryTrigger") as XmlElement;
            link.SecondaryTrigger = ReadKeyTrigger(secondaryTriggerElement);
            return link;
        }

        /// <summary>
        /// Every flag is required. bool.Parse accepts True or False in any letter case, which
        /// matches what the bool SetAttribute overload writes.
        /// </summary>
        private SolvoMex.Base.EmulationModes ReadEmulationModes(XmlElement elem)
        {
            return new EmulationModes
            {
                Mouse = elem.GetBoolAttribute("Mouse"),
                Joystick = elem.GetBoolAttribute("Joystick"),
                Fingers = elem.GetBoolAttribute("Fingers"),
                InputAxis = elem.GetBoolAttribute("InputAxis"),
                Acceleration = elem.GetBoolAttribute("Acceleration"),
                Barometer = elem.GetBoolAttribute("Barometer")
            };
        }

        /// <summary>
        /// A repeated Index replaces the earlier tag, because the dictionary indexer overwrites
        /// instead of throwing on duplicates. An IndexesToTags element with no children gives an
        /// empty map.
        /// </summary>
        private ExternalSensorAssembly ReadSensorTagStore(XmlElement elem)
        {
            Dictionary<int, int> indexesToTags = new Dictionary<int, int>();
            XmlElement indexesToTagsElem = elem.SelectSingleNode("IndexesToTags") as XmlElement;
            foreach (XmlElement elemIndexToTag in indexesToTagsElem.SelectNodes("IndexToTag"))
            {
                int index = elemIndexToTag.GetIntAttribute("Index");
                int tag = elemIndexToTag.GetIntAttribute("Tag");
                indexesToTags[index] = tag;
            }
            return new ExternalSensorAssembly(indexesToTags);
        }

        /// <summary>
        /// Text that names no BoardOrientation member yields the enum's default instead of
        /// throwing. A null element throws.
        /// </summary>
        private BoardOrientation ReadOrientation(XmlElement elem)
        {
            string orientationEnum = elem.GetAttribute("Value");
            BoardOrientation orienation;
            Enum.TryParse<BoardOrientation>(orientationEnum, out orienation);
            return orienation;
        }

        /// <summary>
        /// Text that names no BoardPosition member yields the enum's default instead of throwing.
        /// </summary>
        private BoardPosition ReadPosition(XmlElement elem)
        {
            string positionEnum = elem.GetAttribute("Value");
            BoardPosition position;
            Enum.TryParse<BoardPosition>(positionEnum, out position);
            return position;
        }

        /// <summary>
        /// With no Position element, the position is parsed from the Orientation element's Value.
        /// If that text is not a BoardPosition name, the position becomes the enum default.
        /// Orientation and SensorTagStore are required: if either is missing, this throws and the
        /// board keeps its old UserInfo.
        /// </summary>
        private IBoardUserInfo ReadUserInfo(XmlElement elem)
        {
            XmlElement elemSensorTagStore = elem.SelectSingleNode("SensorTagStore") as XmlElement;
            XmlElement elemOrientation = elem.SelectSingleNode("Orientation") as XmlElement;
            XmlElement elemPosition = elem.SelectSingleNode("Position") as XmlElement;
            BoardPosition position = ReadPosition(elemPosition ?? elemOrientation);
            BoardOrientation orientation = ReadOrientation(elemOrientation);
            ExternalSensorAssembly sensorTagStore = ReadSensorTagStore(elemSensorTagStore);
            
            return new BoardUserInfo(position, orientation, sensorTagStore);
        }

        /// <summary>
        /// Bool and float values use the invariant-culture SetAttribute overloads below. String
        /// values use XmlElement's own SetAttribute, which C# prefers over extension methods. The
        /// only caller passes the default key.
        /// </summary>
        private XmlElement AxisMotionLinkElement(BoardMotionLink axis, XmlDocument doc, string key = "AxisMotionLink")
        {
            XmlElement elem = doc.CreateElement(string.Empty, key, string.Empty);
            elem.SetAttribute("IsEnabled", axis.IsEnabled);
            elem.SetAttribute("RealAxis", Vector3fEncoder.Encode(axis.RealAxis));
            elem.SetAttribute("VirtualAxis", axis.VirtualAxis.ToString());
            elem.SetAttribute("Factor", axis.Factor);
            return elem;
        }

        /// <summary>
        /// Writes exactly the attributes ReadKeyTrigger expects. Target is written as the enum
        /// name, so Enum.Parse can read it back.
        /// </summary>
        private XmlElement KeyTriggerElement(KeyTrigger trigger, XmlDocument doc, string key = "KeyTrigger")
        {
            XmlElement elem = doc.CreateElement(string.Empty, key, string.Empty);
            elem.SetAttribute("IsEnabled", trigger.IsEnabled);
            elem.SetAttribute("Target", trigger.Target.ToString());
            elem.SetAttribute("Limit", trigger.Limit);
            elem.SetAttribute("MinValue", trigger.MinValue);
            elem.SetAttribute("MaxValue", trigger.MaxValue);
            elem.SetAttribute("Keys", KeySetEncoder.Encode(trigger.Keys));
            return elem;
        }

        /// <summary>
        /// The reader finds each child by name, so the order here (descriptor, primary, secondary)
        /// is not required for loading.
        /// </summary>
        private XmlElement SensorTriggerLinkElement(SensorTriggerLink link, XmlDocument doc, string key = "SensorTriggerLink")
        {
            XmlElement elem = doc.CreateElement(string.Empty, key, string.Empty);
            SensorDescriptor sensor = link.Info;
            XmlElement elemDescriptor = doc.CreateElement(string.Empty, "SensorDescriptor", string.Empty);
            elemDescriptor.SetAttribute("MinValue", sensor.MinValue);
            elemDescriptor.SetAttribute("MaxValue", sensor.MaxValue);
            elemDescriptor.SetAttribute("HysteresisValue", sensor.HysteresisValue);
            elemDescriptor.SetAttribute("ConfidenceTime", sensor.ConfidenceTime);
            elemDescriptor.SetAttribute("FilterFactor", sensor.FilterFactor);
            elemDescriptor.SetAttribute("Tag", sensor.Tag);
            elem.AppendChild(elemDescriptor);
            XmlElement elemPrimary = KeyTriggerElement(link.PrimaryTrigger, doc, "PrimaryTrigger");
            elem.AppendChild(elemPrimary);
            XmlElement elemSecondary = KeyTriggerElement(link.SecondaryTrigger, doc, "SecondaryTrigger");
            elem.AppendChild(elemSecondary);
            return elem;
        }

        /// <summary>
        /// Mode is written by name for ReadMouseSetup to TryParse. Renaming an enum member makes
        /// files saved earlier load with the default mode.
        /// </summary>
        private XmlElement MouseSetupElement(IMouseSetup mouseSetup, XmlDocument doc)
        {
            XmlElement mouseSetupElem = doc.CreateElement(string.Empty, "MouseSetup", string.Empty);
            mouseSetupElem.SetAttribute("Mode", mouseSetup.Mode.ToString());
            XmlElement axisMotionLinksElem = doc.CreateElement(string.Empty, "AxisMotionLinks", string.Empty);
            foreach (BoardMotionLink axisMotionLink in mouseSetup.AxisMotionLinks)
            {
                XmlElement elem = AxisMotionLinkElement(axisMotionLink, doc, "AxisMotionLink");
                axisMotionLinksElem.AppendChild(elem);
            }
            mouseSetupElem.AppendChild(axisMotionLinksElem);
            return mouseSetupElem;
        }
        private XmlElement JoystickSetupElement(IJoystickSetup joystickSetup, XmlDocument doc)
        {
            XmlElement joystickSetupElem = doc.CreateElement(string.Empty, "JoystickSetup", string.Empty);
            XmlElement axisMotionLinksElem = doc.CreateElement(string.Empty, "AxisMotionLinks", string.Empty);
            foreach (BoardMotionLink axisMotionLink in joystickSetup.AxisMotionLinks)
            {
                XmlElement elem = AxisMotionLinkElement(axisMotionLink, doc, "AxisMotionLink");
                axisMotionLinksElem.AppendChild(elem);
            }
            joystickSetupElem.AppendChild(axisMotionLinksElem);
            return joystickSetupElem;
        }
        /// <summary>
        /// Writes the sensor links in list order under SensorTriggerLinks, the container name that
        /// ReadFingerSetup looks for.
        /// </summary>
        private XmlElement FingerSetupElement(IFingerSetup fingerSetup, XmlDocument doc)
        {
            XmlElement fingerSetupElem = doc.CreateElement(string.Empty, "FingerSetup", string.Empty);
            XmlElement sensorTriggersElem = doc.CreateElement(string.Empty, "SensorTriggerLinks", string.Empty);
            foreach (SensorTriggerLink sensorTrigger in fingerSetup.Sensors)
            {
                XmlElement elem = SensorTriggerLinkElement(sensorTrigger, doc, "SensorTriggerLink");
                sensorTriggersElem.AppendChild(elem);
            }
            fingerSetupElem.AppendChild(sensorTriggersElem);
            return fingerSetupElem;
        }
        private XmlElement EmulationModesElement(EmulationModes value, XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement(string.Empty, "EmulationModes", string.Empty);
            elem.SetAttribute("Mouse", value.Mouse);
            elem.SetAttribute("Joystick", value.Joystick);
            elem.SetAttribute("Fingers", value.Fingers);
            elem.SetAttribute("InputAxis", value.InputAxis);
            elem.SetAttribute("Acceleration", value.Acceleration);
            elem.SetAttribute("Barometer", value.Barometer);
            return elem;
        }

        /// <summary>
        /// Writes one IndexToTag pair per entry of value.Indexes, using the tag FindTag returns for
        /// that index. ReadSensorTagStore rebuilds the dictionary for ExternalSensorAssembly from
        /// these pairs.
        /// </summary>
        private XmlElement SensorTagStoreElement(ExternalSensorAssembly value, XmlDocument doc)
        {
            XmlElement sensorTagStoreElem = doc.CreateElement(string.Empty, "SensorTagStore", string.Empty);
            XmlElement indexesToTagsElem = doc.CreateElement(string.Empty, "IndexesToTags", string.Empty);
            foreach (int index in value.Indexes)
            {
                int tag = value.FindTag(index);
                XmlElement indexToTagElem = doc.CreateElement(string.Empty, "IndexToTag", string.Empty);
                indexToTagElem.SetAttribute("Index", index);
                indexToTagElem.SetAttribute("Tag", tag);
                indexesToTagsElem.AppendChild(indexToTagElem);
            }
            sensorTagStoreElem.AppendChild(indexesToTagsElem);
            return sensorTagStoreElem;
        }

        private XmlElement PositionElement(BoardPosition value, XmlDocument doc)
        {
            XmlElement positionElem = doc.CreateElement(string.Empty, "Position", string.Empty);
            positionElem.SetAttribute("Value", value.ToString());
            return positionElem;
        }

        private XmlElement OrientationElement(BoardOrientation value, XmlDocument doc)
        {
            XmlElement orientationElem = doc.CreateElement(string.Empty, "Orientation", string.Empty);
            orientationElem.SetAttribute("Value", value.ToString());
            return orientationElem;
        }

        /// <summary>
        /// Position is written as its own element, so files saved here never use the reader's
        /// fallback of taking the position from Orientation.
        /// </summary>
        private XmlElement UserInfoElement(IBoardUserInfo value, XmlDocument doc)
        {
            XmlElement userInfoElem = doc.CreateElement(string.Empty, "UserInfo", string.Empty);
            userInfoElem.AppendChild(PositionElement(value.Position, doc));
            userInfoElem.AppendChild(OrientationElement(value.Orientation, doc));
            userInfoElem.AppendChild(SensorTagStoreElement(value.SensorAssembly, doc));
            return userInfoElem;
        }

        /// <summary>
        /// doc must be the document that the result will be appended to, because every node here
        /// comes from doc.CreateElement. The caller decides where the returned element goes.
        /// </summary>
        public XmlElement BoardElement(BoardItem board, XmlDocument doc)
        {
            XmlElement boardElem = doc.CreateElement(string.Empty, "Board", string.Empty);
            XmlElement mouseSetupElem = this.MouseSetupElement(board.MouseSetup, doc);
            boardElem.AppendChild(mouseSetupElem);
            XmlElement joystickSetupElem = this.JoystickSetupElement(board.JoystickSetup, doc);
            boardElem.AppendChild(joystickSetupElem);
            XmlElement fingerSetupElem = this.FingerSetupElement(board.FingerSetup, doc);
            boardElem.AppendChild(fingerSetupElem);
            XmlElement modesElem = this.EmulationModesElement(board.EmulationModes, doc);
            boardElem.AppendChild(modesElem);
            XmlElement userInfoElement = this.UserInfoElement(board.UserInfo, doc);
            boardElem.AppendChild(userInfoElement);
            return boardElem;
        }

        /// <summary>
        /// A new document has no DocumentElement, so root is null. InsertBefore with a null
        /// reference appends the declaration as the first child. The Boards element appended
        /// afterwards becomes the root.
        /// </summary>
        public XmlDocument SuiteDocument(BoardSuite suite)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(declaration, root);
            XmlElement suiteElem = doc.CreateElement(string.Empty, "Boards", string.Empty);
            foreach (BoardItem board in suite.Boards)
            {
                XmlElement elem = this.BoardElement(board, doc);
                suiteElem.AppendChild(elem);
            }
            doc.AppendChild(suiteElem);
            return doc;
        }

        /// <summary>
        /// A static logger shared by all instances. Load uses it to record per-section read
        /// failures.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// Typed attribute helpers shared by the reader and writer. Numbers are parsed and formatted
    /// with the invariant culture, so a file saved on a machine that writes decimal commas still
    /// loads on another machine.
    /// </summary>
    internal static class XmlElementExtensions
    {
        /// <summary>
        /// Throws when the attribute is missing, because GetAttribute then returns an empty string.
        /// Also throws when the value is outside 0 to 255.
        /// </summary>
        public static byte GetByteAttribute(this XmlElement xmlElement, string name)
        {
            return byte.Parse(xmlElement.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses the same parse, but returns defaultValue instead of throwing for missing, malformed
        /// or out-of-range text.
        /// </summary>
        public static byte GetByteAttribute(this XmlElement xmlElement, string name, byte defaultValue)
        {
            byte value;
            if (byte.TryParse(xmlElement.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }

        public static void SetAttribute(this XmlElement xmlElement, string name, byte value)
        {
            string valueText = value.ToString(CultureInfo.InvariantCulture);
            xmlElement.SetAttribute(name, valueText);
        }

        /// <summary>
        /// Empty text from a missing attribute throws. bool.Parse does not depend on culture.
        /// </summary>
        public static bool GetBoolAttribute(this XmlElement xmlElement, string name)
        {
            return bool.Parse(xmlElement.GetAttribute(name));
        }

        public static void SetAttribute(this XmlElement xmlElement, string name, bool value)
        {
            string valueText = value.ToString(CultureInfo.InvariantCulture);
            xmlElement.SetAttribute(name, valueText);
        }

        /// <summary>
        /// Throws on a missing attribute or on a value outside the int range.
        /// </summary>
        public static int GetIntAttribute(this XmlElement xmlElement, string name)
        {
            return int.Parse(xmlElement.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static void SetAttribute(this XmlElement xmlElement, string name, int value)
        {
            string valueText = value.ToString(CultureInfo.InvariantCulture);
            xmlElement.SetAttribute(name, valueText);
        }

        /// <summary>
        /// Throws on a missing attribute. The invariant culture makes "0.5" parse the same
        /// everywhere.
        /// </summary>
        public static float GetFloatAttribute(this XmlElement xmlElement, string name)
        {
            return float.Parse(xmlElement.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static void SetAttribute(this XmlElement xmlElement, string name, float value)
        {
            string valueText = value.ToString(CultureInfo.InvariantCulture);
            xmlElement.SetAttribute(name, valueText);
        }
    }
}
