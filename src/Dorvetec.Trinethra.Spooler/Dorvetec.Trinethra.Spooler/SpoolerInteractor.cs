/*
 * Declares SpoolerInteractor with one public static method, GetDcmFiles, which takes no arguments
 * and returns nothing.
 */
using Dorvetec.Trinethra.Dicm.Persistance;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Loging.Model;

namespace Dorvetec.Trinethra.Spooler
{
	public class SpoolerInteractor
	{
		public static void GetDcmFiles()
		{
			
		}
	}
}
