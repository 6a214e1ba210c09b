/*
 * Stores a timed text attached to a digital signage resource, holding a duration, an order
 * position and the text. New texts start with a duration of 5 seconds and Position -1. OnSaving
 * replaces -1 with the slot after the parent's highest position, so a text's order is fixed when
 * it is first saved, not when it is created.
 */
using System;
using System.Linq;
using static ValnoRa.Base.Lang;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObjectAttribute("S_Config_DigitalSignageText_SingularName", "", "Position")]
	public class DigitalSignageText : DomainObject
	{
		[Exportable]
		[DomainField("S_Config_DigitalSignageText_DurationInSeconds", DomainFieldType.Integer)]
		public int DurationInSeconds
		{
			get { return GetPropertyValue<int>("DurationInSeconds"); }
			set { SetPropertyValue<int>("DurationInSeconds", value); }
		}

		[Exportable]
		[DomainField("S_Config_DigitalSignageText_Position", DomainFieldType.Integer)]
		public int Position
		{
			get { return GetPropertyValue<int>("Position"); }
			set { SetPropertyValue<int>("Position", value); }
		}

		[Association]
		public DigitalSignageResource Parent
		{
			get { return GetPropertyValue<DigitalSignageResource>("Parent"); }
			set { SetPropertyValue<DigitalSignageResource>("Parent", value); }
		}

		[Exportable]
		[DomainField("S_Config_DigitalSignageText_Text", DomainFieldType.String)]
		public string Text
		{
			get { return GetPropertyValue<string>("Text"); }
			set { SetPropertyValue<string>("Text", value); }
		}

		public DigitalSignageText(Session session) : base(session)
		{
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			DurationInSeconds = 5;
			// -1 marks a position not yet assigned, and OnSaving relies on this exact value.
			Position = -1;
		}

		public override string GetFields()
		{
			return "DurationInSeconds,Text";
		}

		public override string GetPrintToolFields()
		{
			return GetFields();
		}

		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);

			if (string.IsNullOrEmpty(Text))
			{
				add("S_Config_DigitalSignageText_Errors_TextIsMandatory");
			}
		}

		protected override void OnSaving()
		{
			base.OnSaving();
			// Only the unassigned marker is replaced, so a position set explicitly is kept even if
			// another text already uses it.
			if (Position == -1)
			{
				if (Parent != null && Parent.Texts.Count > 0)
				{
					// Example: sibling positions 0, 1 and 4 give 5; if every text in the
					// collection is still -1, the maximum is -1 and the result is 0.
					Position = Parent.Texts.Max(x => x.Position) + 1;
				}
				else
				{
					// With no parent or an empty text collection, numbering starts at 0.
					Position = 0;
				}
			}
		}
	}
}
