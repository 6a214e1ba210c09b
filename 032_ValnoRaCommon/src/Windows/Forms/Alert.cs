using System;
using System.Windows.Forms;

namespace ValnoRa.Common.Windows.Forms
{
	/// <summary>
	/// Classe di utilità per la visualizzazione di avvisi per conto dell'interfaccia.
	/// </summary>
	/// <remarks>
	/// In questa release sono gestiti il caso 'Warning', quello 'Error' ed 'Exception'.
	/// </remarks>
	public class Alert
	{
		#region Constructors
		/// <summary>
		/// Only static members, so no instances.
		/// </summary>
		private Alert(){}
		#endregion Constructors

		#region Methods public static
		/// <summary>
		/// Mostra avviso di tipo informativo.
		/// </summary>
		/// <param name="message"></param>
		public static void ShowInformation(string message)
		{
			// Every box uses Application.ProductName as its caption.
			MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);	
		}

		/// <summary>
		/// Mostra avviso di tipo Warning.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="buttons">Pulsanti da visualizzare</param>
		public static DialogResult ShowWarning(string message, MessageBoxButtons buttons)
		{
			return MessageBox.Show(message, Application.ProductName, buttons, MessageBoxIcon.Warning);	
		}

		/// <summary>
		/// Mostra avviso di tipo Warning con pulsanti preimpostati (OK)
		/// </summary>
		/// <param name="message"></param>
		public static DialogResult ShowWarning(string message)
		{
			return Alert.ShowWarning(message, MessageBoxButtons.OK);	
		}

		/// <summary>
		/// Mostra avviso di tipo Question.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="buttons">Pulsanti da visualizzare</param>
		public static DialogResult ShowQuestion(string message, MessageBoxButtons buttons)
		{
			return MessageBox.Show(message, Application.ProductName, buttons, MessageBoxIcon.Question);	
		}

		/// <summary>
		/// Mostra avviso di tipo Error.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="buttons">Pulsanti da visualizzare</param>
		public static DialogResult ShowError(string message, MessageBoxButtons buttons)
		{
			return MessageBox.Show(message, Application.ProductName, buttons, MessageBoxIcon.Error);		
		}

		/// <summary>
		/// Mostra avviso di tipo Error con pulsanti preimpostati (OK)
		/// </summary>
		/// <param name="message"></param>
		public static DialogResult ShowError(string message)
		{
			return Alert.ShowError(message, MessageBoxButtons.OK);		
		}

		/// <summary>
		/// Mostra l'eccezione ex generatasi.
		/// </summary>
		/// <param name="ex"></param>
		public static void ShowException(Exception ex)
		{
			// ex must not be null. Only the type name and the message are shown, with no stack
			// trace or inner exception.
			string msg = string.Format("{0}\n\nTipo: {1}\n\nMessaggio: {2}", "Si è verificato un errore durante l'esecuzione del programma.", ex.GetType().Name, ex.Message);
			Alert.ShowError(msg);			
		}
		#endregion Methods public static
	}
}
