/*
 * Uploads one DICOM file per call to the configured PACS and records the outcome. StorageSCUSend
 * builds a StorageScu for a single file from PacsConfig.dcmStoreConfig and starts an asynchronous
 * send. OnSendComplete later runs with that same scu and writes the mapped upload status for each
 * instance to the database. On success it also deletes every file the database lists as completed,
 * plus any parent folder left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using Dorvetec.Trinethra.Dicm.Persistance;
using Pellucid.Dicom;
using Pellucid.Dicom.Network;
using Pellucid.Dicom.Network.Messages;
using Pellucid.Dicom.Network.Messages.Services;
using Pellucid.Dicom.Network.Scu;
using Dorvetec.Trinethra.Dicm.Util;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Loging.Model;

namespace Dorvetec.Trinethra.Spooler
{
	internal class SCU
	{
		public static void StorageSCUSend(string fileName)
		{
			try
			{

				// Checked again for each file; with invalid settings the call only logs, and the
				// file is not sent.
				if (PacsConfig.ArePacsDetailsValid())
				{
					List<StorageInstance> storageInstanceList = new List<StorageInstance>();
					IList<StorageInstance> storageInstances;
					StorageInstance storageInstance = new StorageInstance(fileName);
					storageInstanceList.Add(storageInstance);
					storageInstances = storageInstanceList;
					StorageScu scu = new StorageScu(PacsConfig.dcmStoreConfig.LoaclAET, PacsConfig.dcmStoreConfig.ScpAET, PacsConfig.dcmStoreConfig.ScpAddress, Convert.ToInt32(PacsConfig.dcmStoreConfig.ScpPort));
					scu.ImageStoreCompleted += OnImageStoreComplete;
					scu.AddStorageInstanceList(storageInstances);
					// BeginSend returns without waiting; the scu is passed as async state so
					// OnSendComplete can read its results and dispose it.
					scu.BeginSend(OnSendComplete, scu);
				}
				else
				{
					Logger.LogInfo("DICOM: invalid PACS details");
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("DICOM: Error SCU Send", ex);
			}
		}

		private static void OnImageStoreComplete(Object sender, StorageInstance storageInstance)
		{
			StorageScu scu = (StorageScu)sender;
		}

		private static void OnSendComplete(IAsyncResult ar)
		{
			try
			{
				StorageScu scu = (StorageScu)ar.AsyncState;
				// An empty FailureDescription means the exchange produced a result status;
				// otherwise the failure is only logged and no database status is written.
				if (string.IsNullOrEmpty(scu.FailureDescription))
				{
					DicomState result = scu.ResultStatus;
					foreach (StorageInstance storageInstance in scu.StorageInstanceList)
					{
						// The single ResultStatus of the whole send applies to every instance;
						// with one file per scu, that is the file just sent.
						DbManager.UpdateDicomStatusForFileUploaded(GetStatusTypes(scu.ResultStatus), storageInstance.Filename);
						if (result == DicomState.Success)
						{
							Logger.LogInfo("DICOM: " + Path.GetFileName(storageInstance.Filename) + " Successfully send to PACS..");

							try
							{
								// Removes all files the database marks as completed, not only this
								// one, so earlier successes are cleaned up here too.
								List<string> filesToDelete = DbManager.GetDicomCompletedFilesToDelete();
								foreach (string file in filesToDelete)
								{
									if (File.Exists(file))
									{
										File.Delete(file);
										Logger.LogInfo("DICOM: Deleted dicom uploaded file " + file);
									}
									// Once a file is gone, its folder is removed only if it holds
									// no files and no subfolders; a folder with anything left
									// stays.
									string parentDir = new DirectoryInfo(file).Parent.FullName;
									if (Directory.Exists(parentDir) && Directory.GetFiles(parentDir).Length == 0 && Directory.GetDirectories(parentDir).Length == 0)
									{
										Directory.Delete(parentDir);
									}
								}
							}
							catch (Exception ex)
							{
								Logger.LogError("DICOM: Error deleting images", ex);
							}
						}
						if (result == DicomState.Pending)
						{
							Logger.LogInfo(Path.GetFileName(storageInstance.Filename) + "DICOM: Pending");
						}
						if (result == DicomState.Warning)
						{
							Logger.LogInfo(Path.GetFileName(storageInstance.Filename) + "DICOM: Warning");
						}
						if (result == DicomState.Failure)
						{
							Logger.LogInfo(Path.GetFileName(storageInstance.Filename) + "DICOM: Fail to send to PACS..");
						}
						if (result == DicomState.Cancel)
						{
							Logger.LogInfo(Path.GetFileName(storageInstance.Filename) + "DICOM: Cancel");
						}
					}
				}
				else
				{
					Logger.LogInfo("-----------" + scu.FailureDescription.ToString() + "----------");
				}
				if (scu != null)
				{
					((IDisposable)scu).Dispose();
				}

			}
			catch (Exception ex)
			{
				Logger.LogError("DICOM: error updating OnSendComplete", ex);
			}
			finally
			{
				GC.Collect();
			}
		}

		/// <summary>
		/// Warning and any unlisted state map to Error and Pending maps to UploadPaused, so only
		/// Success is stored as UploadSuccess.
		/// </summary>
		private static UploadStatusType GetStatusTypes(DicomState dicomState)
		{
			switch (dicomState)
			{
				case DicomState.Success:
					return UploadStatusType.UploadSuccess;
				case DicomState.Cancel:
					return UploadStatusType.UploadCanceled;
				case DicomState.Failure:
					return UploadStatusType.Error;
				case DicomState.Pending:
					return UploadStatusType.UploadPaused;
				case DicomState.Warning:
					return UploadStatusType.Error;
				default:
					return UploadStatusType.Error;
			}
		}
	}
}
