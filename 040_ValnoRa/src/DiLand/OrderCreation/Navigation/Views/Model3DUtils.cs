namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using System;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Measures a 3D model in its own units (the previews read them as millimetres).
    /// </summary>
    internal static class Model3DUtils
    {
        internal class Model3DInfo
        {
            public double BoundsVolume { get; set; }

            public double MeshVolume { get; set; }

            public Size3D Size { get; set; }
        }

        /// <summary>
        /// The volume the meshes enclose (the sum of the signed volumes of their triangles, so a
        /// closed mesh gives its volume), the volume of the bounding box and its size.
        /// </summary>
        public static Model3DInfo GetModel3DInfo(Model3D model)
        {
            var bounds = model.Bounds;
            return new Model3DInfo
            {
                MeshVolume = Math.Abs(GetMeshVolume(model, Transform3D.Identity)),
                BoundsVolume = bounds.SizeX * bounds.SizeY * bounds.SizeZ,
                Size = bounds.Size
            };
        }

        private static double GetMeshVolume(Model3D model, Transform3D parentTransform)
        {
            var transform = new Transform3DGroup { Children = { model.Transform ?? Transform3D.Identity, parentTransform } };
            var group = model as Model3DGroup;
            if (group != null)
            {
                double sum = 0;
                foreach (var child in group.Children)
                    sum += GetMeshVolume(child, transform);
                return sum;
            }
            var mesh = (model as GeometryModel3D)?.Geometry as MeshGeometry3D;
            if (mesh == null)
                return 0;
            double volume = 0;
            for (int i = 0; i + 2 < mesh.TriangleIndices.Count; i += 3)
            {
                var a = (Vector3D)transform.Transform(mesh.Positions[mesh.TriangleIndices[i]]);
                var b = (Vector3D)transform.Transform(mesh.Positions[mesh.TriangleIndices[i + 1]]);
                var c = (Vector3D)transform.Transform(mesh.Positions[mesh.TriangleIndices[i + 2]]);
                volume += Vector3D.DotProduct(a, Vector3D.CrossProduct(b, c)) / 6;
            }
            return volume;
        }
    }
}
