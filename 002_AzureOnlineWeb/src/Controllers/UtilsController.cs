/*
 * Turns a small line-based wiki markup into HTML and renders it in the WikiToHtml view together
 * with the source text. Each line goes through ReplaceUrls and then ReplaceEm. It is then wrapped
 * as a list item, heading or paragraph. The only state carried between lines is whether a list is
 * open. WikiToHtmlModel holds the result, and Encoded gives an HTML-encoded copy of Content with
 * CRLFs turned into "<br />".
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Azure.Online.Web.Controllers
{
	public class WikiToHtmlModel
	{
		public string Content { get; set; }
		public string Wiki { get; set; }

		/// <summary>
		/// Splits on CRLF only, so a lone LF stays in a line. For example, "a&lt;b\r\nc" gives
		/// "a&amp;lt;b&lt;br /&gt;c".
		/// </summary>
		public string Encoded
		{
			get
			{
				var content = Content ?? "";
				var ary = content.Split(new[] { "\r\n" }, StringSplitOptions.None);
				ary = ary.Select(HttpUtility.HtmlEncode).ToArray();
				return string.Join("<br />", ary);
			}
		}
	}

	public class UtilsController : Controller
	{
		public ActionResult WikiToHtml(string wiki)
		{
			var builder = string.Empty;

			wiki = wiki ?? "";
			var sr = new StringReader(wiki);
			var listOpened = false;
			while (sr.Peek() >= 0)
			{
				var line = sr.ReadLine();
				line = ReplaceUrls(line);
				line = ReplaceEm(line);
				// Blank lines are dropped entirely and do not close an open list, so items
				// separated by blank lines stay in one list.
				if (!string.IsNullOrWhiteSpace(line))
				{
					// A "* " line becomes an li item. The first one in a run also opens the ul,
					// and the first non-list line closes it.
					if (line.StartsWith("* "))
					{
						line = line.Substring(2);
						if (!listOpened)
						{
							line = "<ul class='disc'>\r\n<li>" + line + "</li>";
							listOpened = true;
						}
						else
						{
							line = "<li>" + line + "</li>";
						}
					}
					else
					{
						if (listOpened)
						{
							builder += "</ul>\r\n";
							listOpened = false;
						}
					}

					if (line.StartsWith("! "))
					{
						line = line.Substring(2);
						line = "<h2>" + line + "</h2>";
					}
					else
					{
						// A "!! " line never matches the "! " test above, because its second
						// character is "!", so it reaches here and becomes h5.
						if (line.StartsWith("!! "))
						{
							line = line.Substring(3);
							line = "<h5>" + line + "</h5>";
						}
						else
						{
							// Lines inside an open list are left unwrapped, so list items get no p
							// tags.
							if (!listOpened)
							{
								line = "<p>" + line + "</p>";
							}
						}
					}

					builder += line + "\r\n";
				}
			}
			// Closes a list that runs to the last line.
			if (listOpened)
			{
				builder += "</ul>\r\n";
			}

			return View("WikiToHtml", new WikiToHtmlModel { Content = builder, Wiki = wiki });
		}

		/// <summary>
		/// Pairs underscores into em tags, left to right. For example, "a _b_ c" has start 2 and
		/// end 4, giving "a &lt;em&gt;b&lt;/em&gt; c". An underscore with no partner is left as it
		/// is.
		/// </summary>
		private static string ReplaceEm(string content)
		{
			var pos = 0;
			while (pos < content.Length)
			{
				var start = IndexOfEm(content, pos);
				if (start < 0)
				{
					return content;
				}
				pos = start + 1;

				var end = IndexOfEm(content, pos);
				if (end < 0)
				{
					return content;
				}
				pos = end + 1;
				var before = content.Substring(0, start);
				var after = content.Substring(end + 1);
				var em = content.Substring(start + 1, end - start - 1);
				content = before + "<em>" + em + "</em>" + after;
			}

			return content;
		}

		/// <summary>
		/// When a link tag begins before the next underscore, the search restarts after the
		/// following "&lt;/a&gt;". Because ReplaceUrls runs first, underscores inside a generated
		/// link are never paired.
		/// </summary>
		private static int IndexOfEm(string content, int pos)
		{
			var index = content.IndexOf("_", pos, StringComparison.InvariantCulture);
			var link = content.IndexOf("<a href='", pos, StringComparison.InvariantCulture);
			if (index < 0 || link < 0 || link > index)
			{
				return index;
			}
			return IndexOfEm(content, content.IndexOf("</a>", link, StringComparison.InvariantCulture) + 4);
		}

		private static string ReplaceUrls(string content)
		{
			var pos = 0;
			while (pos < content.Length)
			{
				var start = content.IndexOf("[url:", pos, StringComparison.InvariantCulture);
				if (start < 0)
				{
					return content;
				}
				pos = start + 5;

				var end = content.IndexOf("]", pos, StringComparison.InvariantCulture);
				if (end < 0)
				{
					return content;
				}
				pos = end + 1;
				var before = content.Substring(0, start);
				var after = content.Substring(end + 1);
				var url = content.Substring(start + 5, end - start - 5);
				content = before + "<a href='" + url + "' target='_blank'>" + url + "</a>" + after;
			}

			return content;
		}
	}
}
