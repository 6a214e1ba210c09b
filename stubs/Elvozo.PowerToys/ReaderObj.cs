// Stand-in for the 3D library Elvozo.PowerToys' model readers (not served): a Wavefront OBJ file
// is read for its vertices and faces only, as one mesh with the given material (no normals, no
// texture coordinates, no .mtl materials); the Assimp importer reads OBJ files the same way and
// refuses every other 3D format, and its visual shows nothing.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Media3D;

namespace Elvozo
{
    public class ReaderObj
    {
        public bool IgnoreErrors { get; set; }

        public Model3D ReadModel3D(string fileName, string texturesDirectory, Material defaultMaterial)
        {
            var mesh = new MeshGeometry3D();
            foreach (string line in File.ReadLines(fileName))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 3 && parts[0] == "v")
                    mesh.Positions.Add(new Point3D(Number(parts[1]), Number(parts[2]), Number(parts[3])));
                else if (parts.Length > 3 && parts[0] == "f")
                    for (int i = 3; i < parts.Length; i++)
                    {
                        mesh.TriangleIndices.Add(Index(parts[1], mesh));
                        mesh.TriangleIndices.Add(Index(parts[i - 1], mesh));
                        mesh.TriangleIndices.Add(Index(parts[i], mesh));
                    }
            }
            return new GeometryModel3D(mesh, defaultMaterial);
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        // "7/2/5" names vertex 7 (from 1); a negative number counts back from the last vertex.
        private static int Index(string vertex, MeshGeometry3D mesh)
        {
            int index = int.Parse(vertex.Split('/')[0], CultureInfo.InvariantCulture);
            return index < 0 ? mesh.Positions.Count + index : index - 1;
        }
    }
}

namespace Elvozo.Visuals
{
    public class AssimpModelVisual3D : ModelVisual3D
    {
        public Material DefaultMaterial { get; set; }

        // The model named here is not shown: this stand-in renders nothing.
        public Uri Source { get; set; }

        public AssimpWpfImporter UsedAssimpWpfImporter { get; } = new AssimpWpfImporter();
    }

    public class AssimpWpfImporter
    {
        public Model3D ReadModel3D(string fileName)
        {
            if (!fileName.EndsWith(".obj", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("3D format not supported: " + fileName);
            return new ReaderObj().ReadModel3D(fileName, Path.GetDirectoryName(fileName), new DiffuseMaterial(System.Windows.Media.Brushes.DarkGray));
        }
    }
}
