using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.ZenmeNix.Flexy.Controls;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "Flexy.Tests")]

// The frame control over Mono's WindowsBase, with stand-ins for WPF: its own dependency properties
// keep their values, WPF's (Width, Effect, ...) answer defaults. Its constructor needs WPF's command
// bindings, so it is made without it and given only the parts a test uses.
public class FlexyImageControlTests
{
    static FlexyImageControlTests() { WpfStandIn.Install(); }

    class Area : FlexyImageDecorator
    {
        public override Rect GetImagePosition(Rect controlRect) { return new Rect(0, 0, 200, 100); }
    }

    static FlexyImageControl NewControl(params object[] fieldsAndValues)
    {
        var control = (FlexyImageControl)FormatterServices.GetUninitializedObject(typeof(FlexyImageControl));
        typeof(DependencyObject).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(control, null);
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
        {
            var field = typeof(FlexyImageControl).GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(control, fieldsAndValues[i + 1] ?? Activator.CreateInstance(field.FieldType));
        }
        return control;
    }

    // A Uniform picture fits inside the frame's area (here the stand-in image is 0 wide and high),
    // so at zoom 1 the crop moves it freely instead of pinning it to the area's top left corner.
    [Fact]
    public void DoCropImage_MovesAUniformPictureAtZoomOne()
    {
        var control = NewControl("image", null, "decorator", new Area());
        control.StretchMode = FlexyImageStretchMode.Uniform;

        control.DoCropImage(30, 20);

        Assert.Equal(new Point(30, 20), new Point(control.XOffset, control.YOffset));
    }
}
