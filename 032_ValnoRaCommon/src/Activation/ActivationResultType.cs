namespace ValnoRa.Common.Activation
{
	public enum ActivationResultType
	{
		NonActivated,
		Activated,
		Demo
	}
}
