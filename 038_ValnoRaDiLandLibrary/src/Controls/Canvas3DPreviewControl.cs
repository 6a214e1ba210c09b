using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ValnoRa.DiLand.Library.Controls
{
    /// <summary>
    /// A 3D preview of a canvas print: its cuboids (row by row, columns across) side by side with
    /// extraSpace between them, each face painted with its brush, seen from the front, a little from
    /// above and right.
    /// </summary>
    public class Canvas3DPreviewControl : UserControl
    {
        public Canvas3DPreviewControl(IList<Cuboid3DInfo> cuboids, int rows, int columns, double extraSpace)
        {
            var models = new Model3DGroup();
            models.Children.Add(new AmbientLight(Colors.White));
            double y = 0;
            for (int row = 0; row < rows; row++)
            {
                double x = 0, height = 0;
                for (int column = 0; column < columns && row * columns + column < cuboids.Count; column++)
                {
                    var cuboid = cuboids[row * columns + column];
                    AddCuboid(models, cuboid, x, y);
                    x += cuboid.Width + extraSpace;
                    height = Math.Max(height, cuboid.Height);
                }
                y -= height + extraSpace;
            }
            Rect3D bounds = models.Bounds;
            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, 0);
            double distance = Math.Max(bounds.SizeX, bounds.SizeY) * 1.3;
            var position = new Point3D(center.X + distance * 0.3, center.Y + distance * 0.2, distance);
            var camera = new PerspectiveCamera(position, center - position, new Vector3D(0, 1, 0), 45);
            var viewport = new Viewport3D { Camera = camera };
            viewport.Children.Add(new ModelVisual3D { Content = models });
            Content = viewport;
        }

        private static void AddCuboid(Model3DGroup models, Cuboid3DInfo cuboid, double x, double y)
        {
            double w = cuboid.Width, h = cuboid.Height, d = cuboid.Depth;
            AddFace(models, cuboid.Front, new Point3D(x, y, 0), new Vector3D(w, 0, 0), new Vector3D(0, -h, 0));
            AddFace(models, cuboid.Top, new Point3D(x, y, -d), new Vector3D(w, 0, 0), new Vector3D(0, 0, d));
            AddFace(models, cuboid.Left, new Point3D(x, y, -d), new Vector3D(0, 0, d), new Vector3D(0, -h, 0));
            AddFace(models, cuboid.Right, new Point3D(x + w, y, 0), new Vector3D(0, 0, -d), new Vector3D(0, -h, 0));
            AddFace(models, cuboid.Bottom, new Point3D(x, y - h, 0), new Vector3D(w, 0, 0), new Vector3D(0, 0, -d));
            AddFace(models, cuboid.Back, new Point3D(x + w, y, -d), new Vector3D(-w, 0, 0), new Vector3D(0, -h, 0));
        }

        /// <summary>
        /// A rectangle from its top-left corner, with the brush stretched over it on both sides.
        /// </summary>
        private static void AddFace(Model3DGroup models, Brush brush, Point3D topLeft, Vector3D across, Vector3D down)
        {
            var mesh = new MeshGeometry3D();
            mesh.Positions = new Point3DCollection { topLeft, topLeft + across, topLeft + across + down, topLeft + down };
            mesh.TextureCoordinates = new PointCollection { new Point(0, 0), new Point(1, 0), new Point(1, 1), new Point(0, 1) };
            mesh.TriangleIndices = new Int32Collection { 0, 2, 1, 0, 3, 2 };
            var material = new DiffuseMaterial(brush ?? Brushes.White);
            models.Children.Add(new GeometryModel3D(mesh, material) { BackMaterial = material });
        }
    }
}
