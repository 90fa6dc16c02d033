// Stand-in for System.Web.Optimization (the Microsoft.AspNet.Web.Optimization package), which no registry here serves.
// It holds only what BundleConfig, Global.asax.cs and the home page call: bundles are lists of files, not minified;
// Scripts.Render writes one <script> tag per included file that exists in the site, in the order included.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Hosting;

namespace System.Web.Optimization
{
	public class Bundle
	{
		internal readonly string Path;
		internal readonly List<string> Files = new List<string>();

		protected Bundle(string virtualPath)
		{
			Path = virtualPath;
		}

		public Bundle Include(params string[] virtualPaths)
		{
			Files.AddRange(virtualPaths);
			return this;
		}
	}

	public class ScriptBundle : Bundle
	{
		public ScriptBundle(string virtualPath) : base(virtualPath)
		{
		}
	}

	public class BundleCollection
	{
		internal readonly List<Bundle> Items = new List<Bundle>();

		public void Add(Bundle bundle)
		{
			Items.Add(bundle);
		}
	}

	public static class BundleTable
	{
		public static readonly BundleCollection Bundles = new BundleCollection();
	}

	public static class Scripts
	{
		public static IHtmlString Render(params string[] paths)
		{
			var html = new StringBuilder();
			foreach (var bundle in paths.SelectMany(path => BundleTable.Bundles.Items.Where(b => b.Path == path)))
			{
				foreach (var file in bundle.Files.Where(f => File.Exists(HostingEnvironment.MapPath(f))))
				{
					html.AppendLine("<script src=\"" + VirtualPathUtility.ToAbsolute(file) + "\"></script>");
				}
			}
			return new HtmlString(html.ToString());
		}
	}
}
