// Stand-in for the host program's pressure results reader
// (Syrofen.Calculations.Pressure.ResultsReader): reads the public EPANET 2 binary output file.
// Element IDs are the IDs the file holds; tanks are storage nodes with a non-zero area. Time steps
// are the report periods, in seconds from the simulation start; the file holds no calendar date,
// so StartDateTime is 0 ticks. A time that is not a report period gives NaN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Syrofen.Calculations.Pressure.ResultsReader
{
    public class PressureResultsReader
    {
        private const int MagicNumber = 516114521;
        private const int IdLength = 32;
        private const int NodeVariables = 4;   // demand, head, pressure, quality
        private const int LinkVariables = 8;   // flow, velocity, headloss, quality, status, setting, reaction, friction
        private const int PumpLinkType = 2;

        private float[] m_results;
        private int m_nodeCount;
        private int m_linkCount;
        private int m_periodSize;
        private int m_reportStart;
        private int m_reportStep;
        private Dictionary<string, int> m_nodeIndex;
        private Dictionary<string, int> m_linkIndex;
        private float[] m_elevations;
        private int[] m_startNodes;
        private int[] m_endNodes;

        public int[] TimeSteps { get; private set; }
        public long StartDateTime { get; private set; }
        public string[] NodeIDs { get; private set; }
        public string[] LinkIDs { get; private set; }
        public string[] TankIDs { get; private set; }
        public string[] PumpIDs { get; private set; }

        /// <summary>
        /// Reads the whole file; throws for a missing file or one that is not an EPANET 2 output.
        /// </summary>
        public void Open(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length < 28 || BitConverter.ToInt32(data, 0) != MagicNumber || BitConverter.ToInt32(data, data.Length - 4) != MagicNumber)
                throw new InvalidDataException("'" + fileName + "' is not an EPANET binary output file.");

            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                reader.ReadInt32();
                reader.ReadInt32();
                m_nodeCount = reader.ReadInt32();
                int tankCount = reader.ReadInt32();
                m_linkCount = reader.ReadInt32();
                int pumpCount = reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadBytes(4 * 4);                           // quality option, trace node, flow and pressure units
                reader.ReadInt32();                                 // statistics flag
                m_reportStart = reader.ReadInt32();
                m_reportStep = reader.ReadInt32();
                reader.ReadInt32();                                 // duration
                reader.ReadBytes(3 * 80 + 2 * 260 + 2 * IdLength);  // titles, file names, chemical

                NodeIDs = ReadIds(reader, m_nodeCount);
                LinkIDs = ReadIds(reader, m_linkCount);
                m_startNodes = ReadInts(reader, m_linkCount);
                m_endNodes = ReadInts(reader, m_linkCount);
                int[] linkTypes = ReadInts(reader, m_linkCount);
                int[] tankNodes = ReadInts(reader, tankCount);
                float[] tankAreas = ReadFloats(reader, tankCount);
                m_elevations = ReadFloats(reader, m_nodeCount);
                reader.ReadBytes(2 * 4 * m_linkCount);              // lengths, diameters
                reader.ReadBytes(pumpCount * 7 * 4 + 4);            // energy use section

                List<string> tanks = new List<string>();
                for (int i = 0; i < tankCount; i++)
                {
                    if (tankAreas[i] != 0.0f)
                        tanks.Add(NodeIDs[tankNodes[i] - 1]);
                }
                TankIDs = tanks.ToArray();

                List<string> pumps = new List<string>();
                for (int i = 0; i < m_linkCount; i++)
                {
                    if (linkTypes[i] == PumpLinkType)
                        pumps.Add(LinkIDs[i]);
                }
                PumpIDs = pumps.ToArray();

                int periodCount = BitConverter.ToInt32(data, data.Length - 12);
                m_periodSize = NodeVariables * m_nodeCount + LinkVariables * m_linkCount;
                m_results = ReadFloats(reader, periodCount * m_periodSize);

                TimeSteps = new int[periodCount];
                for (int i = 0; i < periodCount; i++)
                    TimeSteps[i] = m_reportStart + i * m_reportStep;
            }

            m_nodeIndex = IndexOf(NodeIDs);
            m_linkIndex = IndexOf(LinkIDs);
            StartDateTime = 0;
        }

        public void Close()
        {
            m_results = null;
        }

        public bool NodeIDExists(string id) { return m_nodeIndex.ContainsKey(id); }
        public bool LinkIDExists(string id) { return m_linkIndex.ContainsKey(id); }
        public bool TankIDExists(string id) { return Array.IndexOf(TankIDs, id) >= 0; }
        public bool PumpIDExists(string id) { return Array.IndexOf(PumpIDs, id) >= 0; }

        public double GetElevationForNode(string nodeID) { return m_elevations[m_nodeIndex[nodeID]]; }
        public string GetHeadNodeID(string linkID) { return NodeIDs[m_startNodes[m_linkIndex[linkID]] - 1]; }
        public string GetTailNodeID(string linkID) { return NodeIDs[m_endNodes[m_linkIndex[linkID]] - 1]; }

        public double GetDemand(string nodeID, int timeInSeconds) { return NodeValue(0, nodeID, timeInSeconds); }
        public double GetHydraulicGrade(string nodeID, int timeInSeconds) { return NodeValue(1, nodeID, timeInSeconds); }
        public double GetPressure(string nodeID, int timeInSeconds) { return NodeValue(2, nodeID, timeInSeconds); }
        public double GetWaterQuality(string nodeID, int timeInSeconds) { return NodeValue(3, nodeID, timeInSeconds); }

        public double GetFlow(string linkID, int timeInSeconds) { return LinkValue(0, linkID, timeInSeconds); }
        public double GetVelocity(string linkID, int timeInSeconds) { return LinkValue(1, linkID, timeInSeconds); }
        public double GetHeadloss(string linkID, int timeInSeconds) { return LinkValue(2, linkID, timeInSeconds); }
        public double GetAverageWaterQuality(string linkID, int timeInSeconds) { return LinkValue(3, linkID, timeInSeconds); }
        public double GetStatus(string linkID, int timeInSeconds) { return LinkValue(4, linkID, timeInSeconds); }
        public double GetSetting(string linkID, int timeInSeconds) { return LinkValue(5, linkID, timeInSeconds); }

        public double[] GetDemandsForAllNodes(int timeInSeconds) { return AllValues(0, m_nodeCount, timeInSeconds); }
        public double[] GetHydraulicGradesForAllNodes(int timeInSeconds) { return AllValues(m_nodeCount, m_nodeCount, timeInSeconds); }
        public double[] GetPressuresForAllNodes(int timeInSeconds) { return AllValues(2 * m_nodeCount, m_nodeCount, timeInSeconds); }
        public double[] GetWaterQualitiesForAllNodes(int timeInSeconds) { return AllValues(3 * m_nodeCount, m_nodeCount, timeInSeconds); }

        public double[] GetFlowsForAllLinks(int timeInSeconds) { return AllValues(LinkOffset(0), m_linkCount, timeInSeconds); }
        public double[] GetVelocitiesForAllLinks(int timeInSeconds) { return AllValues(LinkOffset(1), m_linkCount, timeInSeconds); }
        public double[] GetHeadlossesForAllLinks(int timeInSeconds) { return AllValues(LinkOffset(2), m_linkCount, timeInSeconds); }
        public double[] GetAverageWaterQualitiesForAllLinks(int timeInSeconds) { return AllValues(LinkOffset(3), m_linkCount, timeInSeconds); }
        public double[] GetStatusesForAllLinks(int timeInSeconds) { return AllValues(LinkOffset(4), m_linkCount, timeInSeconds); }
        public double[] GetSettingsForAllLinks(int timeInSeconds) { return AllValues(LinkOffset(5), m_linkCount, timeInSeconds); }

        /// <summary>
        /// The index of the report period at that time, or -1 when it is not a report period.
        /// </summary>
        private int GetTimeStepIndex(int timeInSeconds)
        {
            return Array.IndexOf(TimeSteps, timeInSeconds);
        }

        private int LinkOffset(int variable)
        {
            return NodeVariables * m_nodeCount + variable * m_linkCount;
        }

        private double NodeValue(int variable, string nodeID, int timeInSeconds)
        {
            int period = GetTimeStepIndex(timeInSeconds);
            int index;
            if (period < 0 || !m_nodeIndex.TryGetValue(nodeID, out index))
                return double.NaN;
            return m_results[period * m_periodSize + variable * m_nodeCount + index];
        }

        private double LinkValue(int variable, string linkID, int timeInSeconds)
        {
            int period = GetTimeStepIndex(timeInSeconds);
            int index;
            if (period < 0 || !m_linkIndex.TryGetValue(linkID, out index))
                return double.NaN;
            return m_results[period * m_periodSize + LinkOffset(variable) + index];
        }

        private double[] AllValues(int offset, int count, int timeInSeconds)
        {
            int period = GetTimeStepIndex(timeInSeconds);
            if (period < 0)
                return new double[] { double.NaN };

            double[] values = new double[count];
            for (int i = 0; i < count; i++)
                values[i] = m_results[period * m_periodSize + offset + i];
            return values;
        }

        private static string[] ReadIds(BinaryReader reader, int count)
        {
            string[] ids = new string[count];
            for (int i = 0; i < count; i++)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(IdLength));
                ids[i] = id.IndexOf('\0') >= 0 ? id.Substring(0, id.IndexOf('\0')) : id.Trim();
            }
            return ids;
        }

        private static int[] ReadInts(BinaryReader reader, int count)
        {
            int[] values = new int[count];
            for (int i = 0; i < count; i++)
                values[i] = reader.ReadInt32();
            return values;
        }

        private static float[] ReadFloats(BinaryReader reader, int count)
        {
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = reader.ReadSingle();
            return values;
        }

        private static Dictionary<string, int> IndexOf(string[] ids)
        {
            Dictionary<string, int> index = new Dictionary<string, int>();
            for (int i = 0; i < ids.Length; i++)
                index[ids[i]] = i;
            return index;
        }
    }
}
