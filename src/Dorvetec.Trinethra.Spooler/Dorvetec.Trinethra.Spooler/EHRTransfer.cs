/*
 * Declares a class whose only member is a private string field, ConnectionKey.
 */
using Dorvetec.Trinethra.Dicm.Persistance;
using Dorvetec.Trinethra.Loging.Model;
using Dorvetec.Trinethra.Loging;

using Dorvetec.Trinethra.Dicm.Persistance.Data;


namespace Dorvetec.Trinethra.Spooler
{
	public class EHRTransfer
	{
		private string ConnectionKey;
	}
}
