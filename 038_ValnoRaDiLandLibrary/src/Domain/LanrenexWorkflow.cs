/*
 * Models one node of a workflow tree linked through Parent and Children, where a node at depth 5
 * is treated as a product and shallower nodes as categories. Settings such as sizes, resolution,
 * rendering type, wizard name and theme lists are inherited by walking up Parent until a node
 * supplies a non-default or non-empty value. The Details JSON is parsed into a
 * LanrenexWorkflowDetails on demand. ToElement turns a subtree into nested Category and Product
 * XML elements, using GetFilteredChildren to skip single-child links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain
{
	public class LanrenexWorkflow : LanrenexTableBase
	{
		public List<LanrenexWorkflow> Children { get; set; }
		public int CoverId { get; set; }
		public string CustomDetails { get; set; }
		public int Deepth { get; set; }
		public string DescriptionLong { get; set; }
		public string DescriptionShort { get; set; }
		public string Details { get; set; }
		public int DimH { get; set; }
		public int DimW { get; set; }
		public bool DualSide { get; set; }
		public List<LanrenexFlexyTheme> FlexyThemes { get; set; }
		public int FormatInfoID { get; set; }
		public List<LanrenexFormatInfo> FormatInfos { get; set; }
		public bool Free { get; set; }
		public int ID { get; set; }
		public int Image { get; set; }
		public int ImageLow { get; set; }
		public bool IsVisible { get; set; }
		public int NumImagesMax { get; set; }
		public int NumImagesMin { get; set; }
		public string LanrenexFormat { get; set; }
		public int PagesMax { get; set; }
		public int PagesMin { get; set; }
		public LanrenexWorkflow Parent { get; set; }
		public int ParentID { get; set; }
		public int Position { get; set; }
		public string Ratio { get; set; }
		public int RenderingType { get; set; }
		public int Resolution { get; set; }
		public List<LanrenexShopFormat> ShopFormats { get; set; }
		public bool SkipToLoad { get; set; }
		public List<LanrenexTheme> Themes { get; set; }
		public string WizardName { get; set; }

		/// <summary>
		/// Overwrites five settings with the nearest set value from this node or its ancestors,
		/// where 0 or an empty wizard name counts as unset. For example, DimW 0 with a parent DimW
		/// of 210 becomes 210; if no node in the chain sets it, it stays 0, or null for WizardName.
		/// </summary>
		public void CopyPropertiesFromParent()
		{
			DimW = GetParentProperty(x => x.DimW, x => x == 0);
			DimH = GetParentProperty(x => x.DimH, x => x == 0);
			Resolution = GetParentProperty(x => x.Resolution, x => x == 0);
			RenderingType = GetParentProperty(x => x.RenderingType, x => x == 0);
			WizardName = GetParentProperty(x => x.WizardName, string.IsNullOrEmpty);
		}

		/// <summary>
		/// Matches Language ignoring case and takes the first matching entry. defaultValue is
		/// returned when no entry matches or get yields null or empty.
		/// </summary>
		public string GetDescription(string language, Func<LanrenexFormatInfo, string> get, string defaultValue)
		{
			string description = null;
		
			var formatInfo = FormatInfos.FirstOrDefault(x => string.Equals(x.Language, language, StringComparison.OrdinalIgnoreCase));
			if (formatInfo != null)
			{
				description = get(formatInfo);
			}

			if (string.IsNullOrEmpty(description))
			{
				description = defaultValue;
			}

			return description;
		}

		/// <summary>
		/// Descends through any chain of single-child nodes and returns the children of the first
		/// node with zero or several children. For A whose only child is B, and B with children C
		/// and D, A yields [C, D]. A chain ending in a leaf yields an empty list.
		/// </summary>
		public ICollection<LanrenexWorkflow> GetFilteredChildren()
		{
			if (Children.Count == 1)
			{
				return Children.Single().GetFilteredChildren();
			}
			return Children.ToList();
		}

		/// <summary>
		/// Returns the list of the nearest node, starting here, whose FlexyThemes is non-empty. If
		/// no node has any, the root's list is returned even if it is empty; GetThemes does the
		/// same for Themes.
		/// </summary>
		public List<LanrenexFlexyTheme> GetFlexyThemes()
		{
			var self = this;
			while (self.Parent != null && self.FlexyThemes.Count == 0)
			{
				self = self.Parent;
			}
			return self.FlexyThemes;
		}

		public List<LanrenexTheme> GetThemes()
		{
			var self = this;
			while (self.Parent != null && self.Themes.Count == 0)
			{
				self = self.Parent;
			}
			return self.Themes;
		}

		/// <summary>
		/// A visible child counts if it is at depth 5 or has such children itself; a hidden child
		/// is skipped together with its whole subtree.
		/// </summary>
		public bool HasProducts()
		{
			return
				Children.Any(x =>
					x.IsVisible &&
					(x.Deepth == 5 || x.HasProducts())
				);
		}

		/// <summary>
		/// A null or empty Details gives an object with all properties at their defaults instead of
		/// calling the deserializer.
		/// </summary>
		public LanrenexWorkflowDetails ParseDetails()
		{
			if (!string.IsNullOrEmpty(Details))
			{
				return JsonConvert.DeserializeObject<LanrenexWorkflowDetails>(Details);
			}
			else
			{
				return new LanrenexWorkflowDetails();
			}
		}

		public XElement ToElement()
		{
			XElement element;

			// Reads this node's own settings, so inherited values appear only if
			// CopyPropertiesFromParent has run on it.
			if (Deepth == 5)
			{
				element = new XElement("Product");
				element.Add(new XAttribute("WorkflowID", ID));
				element.Add(new XAttribute("DimW", DimW));
				element.Add(new XAttribute("DimH", DimH));
				element.Add(new XAttribute("Resolution", Resolution));
				element.Add(new XAttribute("RenderingType", RenderingType));
				element.Add(new XAttribute("WizardName", WizardName ?? string.Empty));
			
			}
			else
			{
				element = new XElement("Category");

				// Intermediate single-child nodes produce no element of their own.
				if (Children.Count > 0)
				{
					foreach (var child in GetFilteredChildren())
					{
						element.Add(child.ToElement());
					}
				}
			}

			// Both element kinds get Name and Description, with null written as an empty string.
			element.Add(new XAttribute("Name", DescriptionShort ?? string.Empty));
			element.Add(new XAttribute("Description", DescriptionLong ?? string.Empty));
		
			return element;
		}

		public override string ToString()
		{
			return DescriptionShort;
		}

		/// <summary>
		/// Returns the first value, from this node upward, that isDefault rejects, or default(T)
		/// once the chain runs out.
		/// </summary>
		private T GetParentProperty<T>(Func<LanrenexWorkflow, T> func, Func<T, bool> isDefault)
		{
			LanrenexWorkflow workflow = this;
			
			while(workflow != null)
			{
				var value = func(workflow);

				if (!isDefault(value))
				{
					return value;
				}

				workflow = workflow.Parent;
			}
			
			return default(T);
		}
	}
}
