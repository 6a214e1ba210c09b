/*
 * Holds an activation outcome: its type, an integer bitmask of enabled options, and the customer
 * and activation codes, all fixed at construction.
 */
using System;

namespace ValnoRa.Common.Activation
{
	public sealed class ActivationResult
	{
		private ActivationResultType type		= ActivationResultType.NonActivated;
		private int activationValue				= 0;
		private string customerCode				= String.Empty;
		private string activationCode			= String.Empty;
		
		public ActivationResult( ActivationResultType type, int activationValue, string customerCode, string activationCode )
		{
			this.type				= type;
			this.activationValue	= activationValue;
			this.customerCode		= customerCode;
			this.activationCode		= activationCode;
		}
		
		public ActivationResult( ActivationResultType type )
		{
			this.type = type;
			if ( type == ActivationResultType.NonActivated )
			{
				activationValue = 0;
			}
			else if ( type == ActivationResultType.Demo )
			{
				// Demo sets the low 16 bits, so OptionEnabled is true for options 1 through 16.
				activationValue = Convert.ToInt32( "FFFF", 16 );
			}
		}

		public bool OptionEnabled( int optionValue )
		{
			// Option n tests bit n-1; for example, option 3 gives 4 and is enabled when that bit
			// is set; 0 or below converts to 0, which every value matches.
			int val = Convert.ToInt32( Math.Pow( 2, optionValue - 1 ) );
			return ( val & activationValue ) == val;
		}

		public bool Activated
		{
			get{ return type == ActivationResultType.Activated; }
		}

		public bool NonActivated
		{
			get{ return type == ActivationResultType.NonActivated; }
		}

		public bool Demo
		{
			get{ return type == ActivationResultType.Demo; }
		}

		public int ActivationValue
		{
			get{ return activationValue; }
		}

		public string CustomerCode
		{
			get{ return customerCode; }
		}

		public string ActivationCode
		{
			get{ return activationCode; }
		}
	}
}
