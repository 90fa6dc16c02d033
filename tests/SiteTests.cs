/*
 * Checks the running site through the shared fixture's client: the home page, the empty /api root
 * and the WikiToHtml converter.
 */
using System;
using System.Net;
using Xunit;

namespace Azure.Online.Tests
{
	[Collection("site")]
	public class SiteTests
	{
		private readonly SiteFixture _site;

		/// <summary>
		/// xUnit passes in the one fixture that the "site" collection shares.
		/// </summary>
		public SiteTests(SiteFixture site)
		{
			_site = site;
		}

		[Fact]
		public void HomePageHoldsTheApiRoot()
		{
			var response = _site.Client.GetAsync("/").Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			var page = response.Content.ReadAsStringAsync().Result;
			Assert.Contains("<title>", page);
			Assert.Contains("'/api'", page);
		}

		[Fact]
		public void ApiRootAnswersEmpty()
		{
			var response = _site.Client.GetAsync("/api").Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			Assert.Equal("", response.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void WikiToHtmlConvertsEachKindOfLine()
		{
			// One line per rule: ! gives h2, !! gives h5, consecutive * lines form a single disc
			// list, _x_ gives em and [url:...] gives a link that opens in a new tab. The page must
			// show that output joined by CRLF, the same output HTML-escaped with <br /> between
			// lines, and the raw input back in the textarea.
			var wiki = "! Title\n!! Part\n* one\n* two\na _word_ here\nsee [url:http://example.com/x]";
			var page = _site.Client.GetStringAsync("/Utils/WikiToHtml?wiki=" + Uri.EscapeDataString(wiki)).Result;
			Assert.Contains("<h2>Title</h2>\r\n<h5>Part</h5>\r\n<ul class='disc'>\r\n<li>one</li>\r\n<li>two</li>\r\n</ul>\r\n"
				+ "<p>a <em>word</em> here</p>\r\n<p>see <a href='http://example.com/x' target='_blank'>http://example.com/x</a></p>", page);
			Assert.Contains("&lt;h2&gt;Title&lt;/h2&gt;<br />&lt;h5&gt;Part&lt;/h5&gt;<br />", page);
			Assert.Contains(">" + wiki + "</textarea>", page);
		}

		[Fact]
		public void WikiToHtmlKeepsEmphasisOutOfLinks()
		{
			// The underscore inside the first URL must stay literal, and both links on one line
			// must convert.
			var wiki = "_see_ [url:http://a.com/x_y] and [url:http://b.com]";
			var page = _site.Client.GetStringAsync("/Utils/WikiToHtml?wiki=" + Uri.EscapeDataString(wiki)).Result;
			Assert.Contains("<p><em>see</em> <a href='http://a.com/x_y' target='_blank'>http://a.com/x_y</a> and <a href='http://b.com' target='_blank'>http://b.com</a></p>", page);
		}

		[Fact]
		public void WikiToHtmlWithoutTextShowsAnEmptyForm()
		{
			var page = _site.Client.GetStringAsync("/Utils/WikiToHtml").Result;
			Assert.Contains("<form method=\"post\" action=\"/Utils/WikiToHtml\">", page);
			Assert.Contains("name=\"wiki\"", page);
			Assert.Contains("></textarea>", page);
		}
	}
}
