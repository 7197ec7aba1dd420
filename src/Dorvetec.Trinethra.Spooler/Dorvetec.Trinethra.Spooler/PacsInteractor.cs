/*
 * Loads PACS connection settings from the database, checks them, and pushes pending DICOM files to
 * the archive. SendToPacs drives the flow. InitPacs fills the shared static dcmStoreConfig from
 * stored JSON. IsPacsConfigured and an echo through ToEchoVerifyForSCU gate the upload, and each
 * file path the database returns goes to SCU.StorageSCUSend. Settings are static, so the SCU code
 * reads the same values, and InitPacs must run before any check that reads them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dorvetec.Trinethra.Dicm.Persistance;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Dicm.Util;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Loging.Model;

namespace Dorvetec.Trinethra.Spooler
{
	public static class PacsConfig
	{
		public static DicomStoreModel dcmStoreConfig;
		private static Pellucid.Dicom.Network.Scu.VerificationScu scuVerify;

		/// <summary>
		/// Requires dcmStoreConfig to be set already; each of the three strings needs at least two
		/// characters after trimming, so an AE title of "A" is rejected.
		/// </summary>
		public static bool ArePacsDetailsValid()
		{
			if (dcmStoreConfig.LoaclAET.Trim().Length > 1 && dcmStoreConfig.ScpAET.Trim().Length > 1 && dcmStoreConfig.ScpAddress.Trim().Length > 1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Unlike ArePacsDetailsValid, this neither trims nor requires two characters, but it also
		/// demands a nonzero port.
		/// </summary>
		public static bool IsPacsConfigured()
		{
			// Check if all values are empty. Or Null.
			if (!String.IsNullOrEmpty(dcmStoreConfig.LoaclAET) && !String.IsNullOrEmpty(dcmStoreConfig.ScpAET) && !String.IsNullOrEmpty(dcmStoreConfig.ScpAddress) && dcmStoreConfig.ScpPort != 0)
				return true;
			else
				return false;
		}

		public static void InitPacs()
		{
			try
			{
				Logger.LogInfo("Dicom config started...");
				string dcmModelStr = DbManager.GetDicomStoreSettings();
				// With no stored settings, the field gets a default-constructed model instead of
				// staying unset.
				if (dcmModelStr == null)
				{
					dcmStoreConfig = new DicomStoreModel();
				}
				else
				{
					dcmStoreConfig = JsonConvert.DeserializeObject<DicomStoreModel>(dcmModelStr);
				}
			}
			catch (Exception ex)
			{
				// On failure, dcmStoreConfig keeps its previous value, which is null if InitPacs
				// has never succeeded.
				Logger.LogError("Error configuring dicom", ex);
			}
		}

		public static bool ToEchoVerifyForSCU()
		{
			try
			{
				if (ArePacsDetailsValid())
				{
					scuVerify = new Pellucid.Dicom.Network.Scu.VerificationScu();
					return (scuVerify.Verify(dcmStoreConfig.LoaclAET, dcmStoreConfig.ScpAET, dcmStoreConfig.ScpAddress, int.Parse(dcmStoreConfig.ScpPort.ToString()))) == Pellucid.Dicom.Network.Scu.VerificationResult.Success;
				}
				else
					return false;
			}
			catch (Exception ex)
			{
				Logger.LogError("Error verifying the pacs connectivity", ex);
				return false;
			}
			finally
			{
				// Runs on every return path, so a verification object never outlives one echo
				// attempt.
				if (scuVerify != null)
				{
					scuVerify.Dispose();
					scuVerify = null;
				}
			}
		}
	}

	public class PacsInteractor
	{
		public void SendToPacs()
		{
			try
			{
				PacsConfig.InitPacs();
				if (PacsConfig.IsPacsConfigured())
				{
					if (PacsConfig.ToEchoVerifyForSCU())
					{
						Logger.LogInfo("Echo Successfull..");
						List<string> dicmFilePathLst = LoadDicomFilePath();
						if (dicmFilePathLst.Count != 0 && dicmFilePathLst != null)
						{
							foreach (string fileName in dicmFilePathLst)
							{
								SCU.StorageSCUSend(fileName);
							}
						}
					}
					else
					{
						Logger.LogInfo("Echo Fail..");
					}
				}
				else
				{
					PacsConfig.InitPacs();
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Error pushing to pacs", ex);
			}
		}

		private List<string> LoadDicomFilePath()
		{
			try
			{
				return DbManager.GetDicomFiles();
			}
			catch (Exception ex)
			{
				Logger.LogError("DICOM: Error loading dicom file path", ex);
				return new List<string>();
			}
		}
	}
}
