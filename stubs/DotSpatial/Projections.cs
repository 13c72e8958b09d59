// Stand-in for DotSpatial.Projections, which is not served: the members the upload calls, handing
// on to Debian's PROJ library (libproj25) through P/Invoke. A code or string that PROJ does not
// know throws.
using System;
using System.Runtime.InteropServices;

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        public ProjectionInfo()
        {
        }

        private ProjectionInfo(string definition)
        {
            Proj.CheckCrs(definition);
            Definition = definition;
        }

        /// <summary>
        /// The PROJ definition of the coordinate system; null for a new, empty projection.
        /// </summary>
        internal string Definition { get; private set; }

        public static ProjectionInfo FromAuthorityCode(string authority, int code)
        {
            return new ProjectionInfo(authority + ":" + code);
        }

        public static ProjectionInfo FromProj4String(string proj4String)
        {
            string definition = proj4String.Trim();
            if (definition.Length == 0 || !definition.StartsWith("+"))
                throw new ArgumentException("'" + proj4String + "' is not a Proj4 string.");
            return new ProjectionInfo(definition.Contains("+type=crs") ? definition : definition + " +type=crs");
        }

        internal static ProjectionInfo FromDefinition(string definition)
        {
            return new ProjectionInfo(definition);
        }
    }

    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static ProjectionInfo WGS1984
                {
                    get { return ProjectionInfo.FromDefinition("EPSG:4326"); }
                }
            }
        }
    }

    public static class Reproject
    {
        /// <summary>
        /// Moves numPoints x,y pairs of xy, from pair startIndex on, from the source to the
        /// destination system in place; geographic coordinates are longitude, latitude in degrees.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            // The z argument is ignored in this stub, so heights are neither read nor changed;
            // DotSpatial's ReprojectPoints passes z, when it is not null, on to its datum
            // transformation.
            Proj.Transform(source.Definition, dest.Definition, xy, 2 * startIndex, numPoints);
        }
    }

    internal static class Proj
    {
        private const string Library = "libproj.so.25";
        private const int Forward = 1;
        private static readonly object s_lock = new object();
        private static IntPtr s_context;

        [DllImport(Library)] private static extern IntPtr proj_context_create();
        [DllImport(Library)] private static extern IntPtr proj_create(IntPtr context, string definition);
        [DllImport(Library)] private static extern IntPtr proj_create_crs_to_crs_from_pj(IntPtr context, IntPtr source, IntPtr target, IntPtr area, IntPtr options);
        [DllImport(Library)] private static extern IntPtr proj_normalize_for_visualization(IntPtr context, IntPtr obj);
        [DllImport(Library)] private static extern int proj_is_crs(IntPtr obj);
        [DllImport(Library)] private static extern IntPtr proj_destroy(IntPtr obj);
        [DllImport(Library)]
        private static extern UIntPtr proj_trans_generic(IntPtr transformation, int direction,
            IntPtr x, UIntPtr strideX, UIntPtr countX, IntPtr y, UIntPtr strideY, UIntPtr countY,
            IntPtr z, UIntPtr strideZ, UIntPtr countZ, IntPtr t, UIntPtr strideT, UIntPtr countT);

        private static IntPtr Context
        {
            get
            {
                if (s_context == IntPtr.Zero)
                    s_context = proj_context_create();
                return s_context;
            }
        }

        internal static void CheckCrs(string definition)
        {
            lock (s_lock)
                proj_destroy(CreateCrs(definition));
        }

        internal static void Transform(string source, string dest, double[] xy, int offset, int count)
        {
            lock (s_lock)
            {
                IntPtr from = CreateCrs(source);
                IntPtr to = CreateCrs(dest);
                IntPtr transformation = proj_create_crs_to_crs_from_pj(Context, from, to, IntPtr.Zero, IntPtr.Zero);
                IntPtr normalized = transformation == IntPtr.Zero ? IntPtr.Zero : proj_normalize_for_visualization(Context, transformation);
                try
                {
                    if (normalized == IntPtr.Zero)
                        throw new ArgumentException("No transformation from '" + source + "' to '" + dest + "'.");

                    GCHandle handle = GCHandle.Alloc(xy, GCHandleType.Pinned);
                    try
                    {
                        IntPtr x = handle.AddrOfPinnedObject() + offset * sizeof(double);
                        UIntPtr stride = (UIntPtr)(2 * sizeof(double));
                        proj_trans_generic(normalized, Forward, x, stride, (UIntPtr)count, x + sizeof(double), stride, (UIntPtr)count,
                            IntPtr.Zero, UIntPtr.Zero, UIntPtr.Zero, IntPtr.Zero, UIntPtr.Zero, UIntPtr.Zero);
                    }
                    finally
                    {
                        handle.Free();
                    }
                }
                finally
                {
                    Destroy(normalized);
                    Destroy(transformation);
                    Destroy(to);
                    Destroy(from);
                }
            }
        }

        private static IntPtr CreateCrs(string definition)
        {
            IntPtr crs = string.IsNullOrEmpty(definition) ? IntPtr.Zero : proj_create(Context, definition);
            if (crs != IntPtr.Zero && proj_is_crs(crs) == 0)
            {
                proj_destroy(crs);
                crs = IntPtr.Zero;
            }
            if (crs == IntPtr.Zero)
                throw new ArgumentException("'" + definition + "' is not a coordinate system PROJ knows.");
            return crs;
        }

        private static void Destroy(IntPtr obj)
        {
            if (obj != IntPtr.Zero)
                proj_destroy(obj);
        }
    }
}
