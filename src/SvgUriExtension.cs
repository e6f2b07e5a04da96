/*
 * Turns an image name written in XAML into a pack Uri by matching it against keys from the
 * embedded resource tables of the executing assembly. The parameterless constructor collects all
 * keys, lowercased; ProvideValue normalizes the name and returns the first key that ends with it,
 * or a NotFound image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Markup;

namespace ZaltaLix.Controls
{
  // Version: 2026.2001.0.0
  [MarkupExtensionReturnType(typeof(Uri))]
  public class SvgUriExtension : MarkupExtension
  {
		private string _image;
		public string Image
		{
			get { return _image; }
			set { _image = value; }
		}

		private List<string> resources = new List<string>();

		/// <summary>
		/// Chains to this() so the key list is filled before the image is set.
		/// </summary>
		public SvgUriExtension(string image) : this()
    {
			_image = image;
		}

    public SvgUriExtension()
    {
			Assembly Executing = Assembly.GetExecutingAssembly();
			foreach(string Resource in Executing.GetManifestResourceNames())
      {
				ResourceReader reader = new ResourceReader(Executing.GetManifestResourceStream(Resource));
				IDictionaryEnumerator enumerator = reader.GetEnumerator();
				while(enumerator.MoveNext()) {
					resources.Add(string.Format("{0}", enumerator.Key).ToLower());
        }
				reader.Close();
			}
    }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// For example, "/Save.SVG " becomes "save.svg" and then "20x16/save.svg"; a name that
			// already contains "/" keeps its folder.
			_image = _image.Trim('/').Trim().ToLower();
			if(!_image.Contains("/")) _image = "20x16/" + _image;
			string appName = typeof(SvgUriExtension).Assembly.GetName().Name;
			foreach(string resource in resources)
      {
				// Suffix match, so the first key in manifest order wins, for example
				// "images/20x16/save.svg".
				if(resource.EndsWith(_image)) {
					return new Uri($"pack://application:,,,/{appName};component/{resource}", UriKind.Absolute);
				}
			}
			return new Uri($"pack://application:,,,/{appName};component/images/20x16/NotFound.svg", UriKind.Absolute);

		}
	}
}
