/*
 * Turns a text string into a WPF 3D Material and turns a diffuse material with a solid colour
 * brush back into text. ConvertFrom reads an optional emissive prefix ("e:" or "emissive:") or
 * specular prefix ("s:" or "specular:" with a power ending in ';'). It then builds either an
 * ImageBrush, when the rest names an image file, or a brush parsed by a shared BrushConverter.
 * Images are looked up as a file, an HTTP(S) URL, application content or resources, resources of
 * loaded assemblies, and finally a web request. The brush is wrapped in an emissive group, a
 * diffuse-plus-specular group or a plain DiffuseMaterial.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Resources;
using System.Windows.Threading;

namespace Elvozo.Assimp.Common
{
    internal class MaterialTypeConverter : TypeConverter
    {
        /// <summary>
        /// Shared by every instance and created lazily by EnsureBrushTypeConverter, so every member
        /// that uses it calls that method first.
        /// </summary>
        private static TypeConverter _brushTypeConverter;
        /// <summary>
        /// Filled on the first call to ContainsSupportedImageExtention and then reused by that
        /// instance.
        /// </summary>
        private string[] _supportedImageExtentions;

        private void EnsureBrushTypeConverter()
        {
            if (_brushTypeConverter == null)
                _brushTypeConverter = new BrushConverter();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// With no context or no instance it reports true for any destination type. For a
        /// DiffuseMaterial holding a SolidColorBrush the answer comes from the BrushConverter,
        /// which keeps it in line with ConvertTo.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (context == null || context.Instance == null)
                return true;

            if (context.Instance is DiffuseMaterial)
            {
                var diffuseMaterial = context.Instance as DiffuseMaterial;
                if (diffuseMaterial.Brush is SolidColorBrush)
                {
                    EnsureBrushTypeConverter();
                    return _brushTypeConverter.CanConvertTo(context, destinationType);
                }
            }

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Null, empty or non-string values, and strings whose brush ends up null, fall through to
        /// the base TypeConverter, which reports the conversion as unsupported. Any exception
        /// thrown while parsing is rethrown wrapped, with the value and its type in the message.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var stringValue = value as string;
            if (!string.IsNullOrEmpty(stringValue))
            {
                try
                {
                    Brush newBrush;
                    bool isEmissiveMaterial = false;
                    // Stays -1 unless a specular prefix with a ';' is found, and only a value
                    // above zero adds a SpecularMaterial.
                    double specularPower = -1;

                    // The lowered copy is used only for prefix checks and for finding the power
                    // indices, so the brush text keeps its original case.
                    var tempStringValue = stringValue.ToLower();
                    if (tempStringValue.StartsWith("e:"))
                    {
                        stringValue = stringValue.Substring(2);
                        isEmissiveMaterial = true;
                    }
                    else if (tempStringValue.StartsWith("emissive:"))
                    {
                        stringValue = stringValue.Substring("emissive:".Length);
                        isEmissiveMaterial = true;
                    }

                    // Example: "s:40;Blue" has ':' at index 1 and ';' at index 4, so the power
                    // text is "40" and "Blue" is left for the brush.
                    if (tempStringValue.StartsWith("s:") || tempStringValue.StartsWith("specular:"))
                    {
                        // get the power value (first after "s:" and before ";")

                        int startIndex = tempStringValue.IndexOf(':'); 
                        int endIndex = tempStringValue.IndexOf(';', startIndex + 1);

                        // Without a ';' IndexOf returns -1, so the prefix stays in the brush text
                        // and the power stays -1.
                        if (endIndex > 0)
                        {
                            string powerString = tempStringValue.Substring(startIndex + 1, endIndex - startIndex - 1).Trim();

                            // If the power text does not parse, TryParse sets specularPower to 0,
                            // and the result is a plain DiffuseMaterial.
                            double.TryParse(powerString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out specularPower);

                            stringValue = stringValue.Substring(endIndex + 1);
                        }
                    }

                    // The check is a case-insensitive substring match, so an extension anywhere in
                    // the text selects the image path instead of the BrushConverter.
                    if (ContainsSupportedImageExtention(stringValue))
                    {
                        // Try to load image

                        BitmapImage bitmapImage = null;
                        Stream stream = null;
                        // A malformed URI throws here, outside the inner try, and is reported
                        // through the wrapped exception of the outer catch.
                        Uri uri = new Uri(stringValue, UriKind.RelativeOrAbsolute);

                        try
                        {
                            if (uri.IsAbsoluteUri)
                            {
                                // Absolute Uri
                                if (uri.IsFile || uri.IsUnc)
                                {
                                    stream = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                                }
                                else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                                {
                                    WebRequest webRequest = null;

                                    webRequest = WebRequest.Create(uri);

                                    if (webRequest != null)
                                    {
                                        stream = webRequest.GetResponse().GetResponseStream();
                                    }
                                }
                            }
                            else
                            {
                                // Relative uri

                                if (Application.Current != null)
                                {
                                    StreamResourceInfo streamResourceInfo = null;
                                    
                                    // This match is case-sensitive. Such pack URIs are read with
                                    // GetRemoteStream instead of the content and resource lookups.
                                    if (stringValue.Contains("siteOfOrigin:,,,"))
                                    {
                                        // see http://msdn.microsoft.com/en-us/library/aa969773.aspx 
                                        streamResourceInfo = Application.GetRemoteStream(uri);
                                    }
                                    else
                                    {
                                        // Content files are tried first and embedded resources
                                        // second. Errors from GetResourceStream are swallowed so
                                        // that the search can go on.
                                        streamResourceInfo = Application.GetContentStream(uri);

                                        if (streamResourceInfo == null)
                                        {
                                            try
                                            {
                                                streamResourceInfo = Application.GetResourceStream(uri);
                                            }
                                            catch 
                                            {
                                            }

                                            // Try to find the resource in assemblies that reference Elvozo.PowerToys (this is needed in some cases in XAML browser application)
                                            if (streamResourceInfo == null && !stringValue.Contains(";component/"))
                                            {
                                                try
                                                {
                                                    // For now ignore any errors that would appear

                                                    if (_allAssemblyNamesThatUsePowerToys == null)
                                                    {
                                                        var assembliesThatReferencePowerToys = from a in AppDomain.CurrentDomain.GetAssemblies() where a.GetReferencedAssemblies().Any(r => r.Name == "Elvozo.PowerToys") select a;
                                                        _allAssemblyNamesThatUsePowerToys = new List<string>();
                                                        foreach (var item in assembliesThatReferencePowerToys)
                                                        {
                                                            string safeAssemblyName = GetSafeAssemblyName(item.FullName);
                                                            _allAssemblyNamesThatUsePowerToys.Add(safeAssemblyName);
                                                        }
                                                    }

                                                    // The leading slash makes the format below produce
                                                    // paths such as "/MyApp;component/images/tex.png"
                                                    // from "images/tex.png" and the assembly "MyApp".
                                                    if (!stringValue.StartsWith("/"))
                                                        stringValue = "/" + stringValue;

                                                    foreach (var assemblyName in _allAssemblyNamesThatUsePowerToys)
                                                    {
                                                        var tempUri = string.Format("/{0};component{1}", assemblyName, stringValue);
                                                        try
                                                        {
                                                            streamResourceInfo = Application.GetResourceStream(new Uri(tempUri, UriKind.RelativeOrAbsolute));
                                                            // The first assembly that yields a stream wins, and
                                                            // the remaining names are not tried.
                                                            if (streamResourceInfo != null)
                                                                break;
                                                        }
                                                        catch
                                                        { 
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }
                                    }
                                    
                                    if (streamResourceInfo != null)
                                    {
                                        stream = streamResourceInfo.Stream;
                                    }
                                }
                            }

                            // If image still not found
                            if (stream == null)
                            {
                                // try to find it in web

                                try
                                {
                                    WebRequest webRequest = WebRequest.Create(uri);

                                    if (webRequest != null)
                                    {
                                        using (WebResponse webResponse = webRequest.GetResponse())
                                        {
                                            // A length of zero or an unknown length (-1) leaves
                                            // the stream null, so the brush becomes null.
                                            if (webResponse.ContentLength > 0)
                                            {
                                                byte[] imageBytes = new byte[webResponse.ContentLength];

                                                using (Stream imageStream = webResponse.GetResponseStream())
                                                {
                                                    // The response is copied one byte at a time into a
                                                    // buffer of the announced length. If it ends early,
                                                    // ReadByte returns -1, Convert.ToByte throws, and
                                                    // the catch below leaves the stream null.
                                                    for (int byteIndex = 0; byteIndex < Convert.ToInt32(webResponse.ContentLength); byteIndex++)
                                                        imageBytes[byteIndex] = (Convert.ToByte(imageStream.ReadByte()));
                                                }
                                                
                                                stream = new MemoryStream(imageBytes);
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (stream != null)
                            {
                                // BeginInit and EndInit frame the StreamSource assignment, and
                                // EndInit decodes the image. A decode failure is caught below and
                                // gives a null bitmap.
                                bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = stream;
                                bitmapImage.EndInit();
                            }                                  
                        }
                        catch (Exception)
                        {
                            bitmapImage = null;
                        }

                        if (bitmapImage != null)
                        {
                            var imageBrush = new ImageBrush(bitmapImage);
                            newBrush = imageBrush;
                        }
                        else
                        {
                            // A null brush skips every material branch below, so ConvertFrom ends
                            // in the base conversion.
                            newBrush = null;
                        }
                    }
                    else
                    {
                        EnsureBrushTypeConverter();
                        newBrush = _brushTypeConverter.ConvertFromString(context, culture, stringValue) as Brush;
                    }


                    // Emissive is checked before specular. Example: "e:Red" gives a group with a
                    // black DiffuseMaterial and an EmissiveMaterial using the red brush.
                    if (newBrush != null)
                    {
                        if (isEmissiveMaterial)
                        {
                            // Emissive Material
                            var materialGroup = new MaterialGroup();

                            MaterialGroup bMaterialGroup = new MaterialGroup();
                            bMaterialGroup.Children.Add(new DiffuseMaterial(Brushes.Black)); // DiffuseMaterial can be added but will not be used because EmissiveMaterial is on top of it
                            bMaterialGroup.Children.Add(new EmissiveMaterial(newBrush));

                            return bMaterialGroup;
                        }
                        
                        // Example: power 40 with "Blue" gives a group with a blue DiffuseMaterial
                        // and a white SpecularMaterial of power 40.
                        if (specularPower > 0)
                        {
                            // Diffuse + Specular material group
                            var materialGroup = new MaterialGroup();

                            MaterialGroup bMaterialGroup = new MaterialGroup();
                            bMaterialGroup.Children.Add(new DiffuseMaterial(newBrush));
                            bMaterialGroup.Children.Add(new SpecularMaterial(Brushes.White, specularPower));

                            return bMaterialGroup;
                        }

                        // Diffuse material
                        return new DiffuseMaterial(newBrush);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Cannot convert '{0}' ({1}) because {2}", value, value.GetType(), ex.Message), ex);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Only a DiffuseMaterial with a SolidColorBrush is converted by the BrushConverter, which
        /// yields the colour text of that brush. Groups, image brushes and other materials go to
        /// the base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is DiffuseMaterial)
            {
                var diffuseMaterial = value as DiffuseMaterial;
                if (diffuseMaterial.Brush is SolidColorBrush)
                {
                    EnsureBrushTypeConverter();
                    return _brushTypeConverter.ConvertTo(context, culture, diffuseMaterial.Brush, destinationType);
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Lowers the text and stops at the first extension found inside it. For example "Tex.PNG"
        /// matches ".png", and "a.tiff" already matches on ".tif".
        /// </summary>
        private bool ContainsSupportedImageExtention(string text)
        {
            if (_supportedImageExtentions == null)
                _supportedImageExtentions = new string[] { ".png", ".jpg", ".gif", ".bmp", ".tif", ".tiff" };

            bool contains = false;
            text = text.ToLower();

            foreach (var imageExtention in _supportedImageExtentions)
            {
                if (text.Contains(imageExtention))
                {
                    contains = true;
                    break;
                }
            }

            return contains;
        }

        /// <summary>
        /// Static cache of the short names of loaded assemblies that reference the named assembly.
        /// It stays null until the first resource miss that reaches the assembly search.
        /// </summary>
        private static List<string> _allAssemblyNamesThatUsePowerToys;
        /// <summary>
        /// Keeps the text before the first comma of a full assembly name. For example "MyApp,
        /// Culture=neutral" gives "MyApp", and a name without commas is returned unchanged.
        /// </summary>
        private static string GetSafeAssemblyName(string assemblyFullName)
        {
            if (!assemblyFullName.Contains(","))
                return assemblyFullName;

            int endIndex = assemblyFullName.IndexOf(",");
            return assemblyFullName.Substring(0, endIndex);
        }
    }
}
