namespace ValnoRa.DiLand.Library.Domain
{
	/// <summary>
	/// Specifies the mode of composate content
	/// </summary>
	public enum TemplateCompositionModeStep
	{
		/// <summary>
		/// Default step for initialize the <see cref="ITemplateCompositionModeStepBehavior"/> and the <see cref="ISequenceCompositionModeStepBehavior"/>
		/// </summary>
		Default,
		/// <summary>
		/// Step of editing a order item composition
		/// </summary>
		Edit,
		/// <summary>
		/// Step of preview a order item composition
		/// </summary>
		Preview,
	}
}
