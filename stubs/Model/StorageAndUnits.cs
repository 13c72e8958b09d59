// Stand-in for the host program's project storage and units (Syrofen.Support.Storage,
// Syrofen.Support.Units): the .wtg project file is XML whose NumericFormatter elements give the
// display unit of each numeric formatter, and a small unit table converts values.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Syrofen.Support.Storage
{
    public interface IStorageElement
    {
        void Read(XElement root);
    }

    public interface IStorageManager
    {
        void Register(IStorageElement element);
        void Read();
    }

    public class XmlStorageFileBase
    {
        public XmlStorageFileBase(string description, string fileName)
        {
            Description = description;
            FileName = fileName;
        }

        public string Description { get; private set; }
        public string FileName { get; private set; }
    }

    public class StorageManagerBase : IStorageManager
    {
        private readonly XmlStorageFileBase m_file;
        private readonly List<IStorageElement> m_elements = new List<IStorageElement>();

        public StorageManagerBase(XmlStorageFileBase file, int version)
        {
            m_file = file;
        }

        public void Register(IStorageElement element)
        {
            m_elements.Add(element);
        }

        /// <summary>
        /// Loads the project file and hands its root to every registered element.
        /// </summary>
        public void Read()
        {
            XElement root = XDocument.Load(m_file.FileName).Root;
            foreach (IStorageElement element in m_elements)
                element.Read(root);
        }
    }

    /// <summary>
    /// The display unit of each numeric formatter, by formatter name.
    /// </summary>
    public class NumericPresentationManager
    {
        public NumericPresentationManager()
        {
            DisplayUnits = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, string> DisplayUnits { get; private set; }
    }

    public class XmlNumericPresentationManagerStorageElement : IStorageElement
    {
        private readonly NumericPresentationManager m_manager;

        public XmlNumericPresentationManagerStorageElement(int version, NumericPresentationManager manager)
        {
            m_manager = manager;
        }

        public void Read(XElement root)
        {
            foreach (XElement formatter in root.Descendants("NumericFormatter"))
                m_manager.DisplayUnits[(string)formatter.Attribute("Name")] = (string)formatter.Attribute("Unit");
        }
    }
}

namespace Syrofen.Support.Units
{
    public class UnitConversionManager
    {
        private struct Unit
        {
            public string Name;
            public string Dimension;
            public double ToBase;
        }

        private static readonly UnitConversionManager s_current = new UnitConversionManager();

        private static readonly Unit[] s_units =
        {
            new Unit { Name = "m", Dimension = "length", ToBase = 1.0 },
            new Unit { Name = "ft", Dimension = "length", ToBase = 0.3048 },
            new Unit { Name = "in", Dimension = "length", ToBase = 0.0254 },
            new Unit { Name = "mm", Dimension = "length", ToBase = 0.001 },
            new Unit { Name = "psi", Dimension = "pressure", ToBase = 6894.757293168 },
            new Unit { Name = "kPa", Dimension = "pressure", ToBase = 1000.0 },
            new Unit { Name = "gpm", Dimension = "flow", ToBase = 6.30901964e-5 },
            new Unit { Name = "L/s", Dimension = "flow", ToBase = 0.001 },
            new Unit { Name = "m3/s", Dimension = "flow", ToBase = 1.0 },
            new Unit { Name = "s", Dimension = "time", ToBase = 1.0 },
            new Unit { Name = "min", Dimension = "time", ToBase = 60.0 },
            new Unit { Name = "hours", Dimension = "time", ToBase = 3600.0 },
            new Unit { Name = "gal", Dimension = "volume", ToBase = 0.003785411784 },
            new Unit { Name = "m3", Dimension = "volume", ToBase = 1.0 },
            new Unit { Name = "ft/s", Dimension = "velocity", ToBase = 0.3048 },
            new Unit { Name = "m/s", Dimension = "velocity", ToBase = 1.0 },
            new Unit { Name = "mg/L", Dimension = "concentration", ToBase = 1.0 },
            new Unit { Name = "%", Dimension = "percent", ToBase = 1.0 },
            new Unit { Name = "ft/1000ft", Dimension = "gradient", ToBase = 0.001 },
            new Unit { Name = "m/km", Dimension = "gradient", ToBase = 0.001 },
            new Unit { Name = "Unitless", Dimension = "none", ToBase = 1.0 },
        };

        public static UnitConversionManager Current
        {
            get { return s_current; }
        }

        public int UnitIndexFor(string unit)
        {
            for (int i = 0; i < s_units.Length; i++)
            {
                if (s_units[i].Name == unit)
                    return i;
            }
            throw new ArgumentException("Unknown unit '" + unit + "'.");
        }

        /// <summary>
        /// The value in the unit of that index; both units must measure the same quantity.
        /// </summary>
        public double Convert(double value, string fromUnit, int toUnitIndex)
        {
            Unit from = s_units[UnitIndexFor(fromUnit)];
            Unit to = s_units[toUnitIndex];
            if (from.Dimension != to.Dimension)
                throw new ArgumentException("Cannot convert " + from.Name + " to " + to.Name + ".");
            return value * from.ToBase / to.ToBase;
        }
    }
}
