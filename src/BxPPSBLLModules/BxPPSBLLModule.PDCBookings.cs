/*
 * Turns PDC bookings into issued-material and received-product quantity rows. Adds a generated
 * start-job booking when an end or break booking has none, and posts bookings to inventory,
 * retrying after COM errors. Each public session-level method opens a DAL module and an ADO.NET
 * transaction, calls the matching Inner method with that pair and commits. On any exception it
 * rolls back and rethrows with the same message and the original as the inner exception. The
 * create-and-process overloads all lead to one path: add and process a start job if needed, create
 * the booking in its own transaction, read it back by code, then process it. Quality assurance
 * journal methods number head and journal rows from the sequence service before writing them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using BxDALforSBODIAPI;
using BxLibCore;

using BxPPS_DALModulesManager = BxPPS_DAL.BxPPS_DALModulesManager;
using BxPPS_BLLModulesManager = BxPPS_BLL.BxPPS_BLLModulesManager;
using Table = BxPPSDataSets.BxPPSDataSet;
using BxPPSDALModule = BxPPSDALModules.BxPPSDALModule;
using BxIADONETTransaction = BxDALInterfaces.BxIADONETTransaction;
using BxCoreUtility = BxLibCore.BxCoreUtility;
using BxPPSDataObjectSet = BxPPSDataSets.DataObjects.BxPPSDataObjectSet;

namespace BxPPSBLLModules
{
	#region BxPPSBLLModule

	public partial class BxPPSBLLModule : BxDALInterfaces.BxBLLModule
	{

		/// <summary>
		/// Builds issued-material and received-product rows for each booking inside the caller's
		/// transaction, without saving them. For each booking it adds one row per matching
		/// milestoned component, one per milestoned product line, and possibly one for the order's
		/// main product. A booking with no matching operation line adds nothing.
		/// </summary>
		public virtual void PDCBookingGenerateQuantitiesInner(
				BxPPSDALModule dal, BxIADONETTransaction tx,
				List<Table.PDCBookingRow> pdcBookingRows,
				out Table.PDCSerialBatchDataTable serialBatchNumbers,
				out Table.PDCMaterialQuantitiesDataTable issuedMaterials,
				out Table.PDCProductQuantitiesDataTable receivedProducts)
		{
			// One counter serves both output tables, so within one call every row gets a distinct
			// number: two material rows and then one product row take 1, 2 and 3.
			int lineNumber = 1;
			// This method produces no serial or batch rows, so callers always receive null here.
			serialBatchNumbers = null;
			issuedMaterials = Table.Me.NewPDCMaterialQuantitiesDataTable();
			receivedProducts = Table.Me.NewPDCProductQuantitiesDataTable();

			// Distinct keys are collected first, so production orders and their lines are each
			// fetched with one query rather than once per booking.
			List<int> prodOrderDocEntries = new List<int>();
			List<string> operationIds = new List<string>();

			foreach (Table.PDCBookingRow pdcBookingRow in pdcBookingRows)
			{
				if (!prodOrderDocEntries.Contains(pdcBookingRow.ProductionOrderDocEntry))
					prodOrderDocEntries.Add(pdcBookingRow.ProductionOrderDocEntry);
				if (!operationIds.Contains(pdcBookingRow.ProductionOrderOperationID))
					operationIds.Add(pdcBookingRow.ProductionOrderOperationID);
			}
						
			BxPPSDataObjectSet.ProductionOrdersObjectList prodOrds = ProdOrdersQueryByDocEntriesInTransaction(prodOrderDocEntries, dal, tx);
			BxPPSDataObjectSet.ProductionOrders_LinesObjectList prodOrderLines = ProdOrderLinesQueryByBxIDsInner(dal, tx, operationIds);

			foreach (Table.PDCBookingRow pdcBooking in pdcBookingRows)
			{
				BxPPSDataObjectSet.ProductionOrdersObjectRow prodOrd = prodOrds.FindByDocEntry(pdcBooking.ProductionOrderDocEntry);
				BxPPSDataObjectSet.ProductionOrders_LinesObjectRow prodOrderLine = prodOrderLines.FindRowByBxID(pdcBooking.ProductionOrderOperationID);

				// A booking whose operation ID matches no production order line yields no rows at
				// all.
				if (prodOrderLine != null)
				{
					BxPPSDataObjectSet.ProductionOrderOperationObjectRow prodOrderOperation = ProdOrderOperationGetByCodeInner(
						prodOrderLine.BxID, false, false, dal, tx);

					BxPPSDataObjectSet.ProductionOrders_LinesObjectList milestonedComponents =
						MaterialsGetAllMilestonedForProdOrderOperationAndPDCBookingInner(dal, tx, pdcBooking);
					
					foreach (BxPPSDataObjectSet.ProductionOrders_LinesObjectRow milestonedComponent in milestonedComponents)
					{
						// Only components in the same milestone group as the booked operation, and
						// with a milestone type set, are issued.
						if (milestonedComponent.MilestoneGroup == prodOrderLine.MilestoneGroup
								&& milestonedComponent.MilestoneType != Table.VVMilestoneTypeEnum.None)
						{
							Table.PDCMaterialQuantitiesRow row = issuedMaterials.NewPDCMaterialQuantitiesRow();

							if (!BxCoreUtility.IsEmpty(pdcBooking.Code))
								row.BookingCode = pdcBooking.Code;
							row.MaterialCode = milestonedComponent.ItemNoSBO;
							// These posting codes issue material for what was actually booked; any
							// other code, such as StartJob, issues for the operation's full
							// planned quantity. Example: 8 completed plus 2 rejected with base 0.5
							// gives 5; StartJob with a planned quantity of 12 gives 6.
							if (pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StartBreak
									|| pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.EndJob
									|| pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.Cancel
									|| pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StafetteTransfer)
							{
								row.UsedQuantity = (pdcBooking.CompletedQuantity + pdcBooking.RejectedQuantity) 
									* milestonedComponent.BaseQuantitySBO;
							}
							else
							{
								row.UsedQuantity = prodOrderOperation.PlannedQuantity
									* milestonedComponent.BaseQuantitySBO;
							}
							
							row.MaterialType = milestonedComponent.RowType;
							row.ProductionOrderMaterialLineID = milestonedComponent.BxID;
							row.ProductionOrderOperationID = prodOrderLine.BxID;
							row.VisOrderTrans = milestonedComponent.VisualOrderSBO;
							BxCoreUtility.SetCodeAndName(row, lineNumber++, true);

							issuedMaterials.AddPDCMaterialQuantitiesRow(row);
						}
					}

					// These values hold the share of the operation that the booking covers. The
					// divisor is the in-house quantity for outsourced operations and the planned
					// quantity otherwise. Example: 4 completed and 1 rejected of 10 give 0.4 and
					// 0.1. Both divisions are decimal, so a zero divisor throws
					// DivideByZeroException, even for a StartJob booking that never uses the
					// results.
					decimal unrejectedMultiplier;
					decimal rejectedMultiplier;

					if (prodOrderOperation.IsOutsourced)
					{
						unrejectedMultiplier = pdcBooking.CompletedQuantity / prodOrderOperation.InHouseQuantity;
						rejectedMultiplier = pdcBooking.RejectedQuantity / prodOrderOperation.InHouseQuantity;
					}
					else
					{
						unrejectedMultiplier = pdcBooking.CompletedQuantity / prodOrderOperation.PlannedQuantity;
						rejectedMultiplier = pdcBooking.RejectedQuantity / prodOrderOperation.PlannedQuantity;
					}					

					BxPPSDataObjectSet.ProductionOrders_LinesObjectList milestonedProducts =
						ProductsGetAllMilestonedForProdOrderOperationAndPDCBookingInner(dal, tx, pdcBooking);

					foreach (BxPPSDataObjectSet.ProductionOrders_LinesObjectRow milestonedProduct in milestonedProducts)
					{
						Table.PDCProductQuantitiesRow row = receivedProducts.NewPDCProductQuantitiesRow();

						if (!BxCoreUtility.IsEmpty(pdcBooking.Code))
							row.BookingCode = pdcBooking.Code;

						row.ProductCode = milestonedProduct.ItemNoSBO;							
						
						// A StartJob books the whole planned output up front, with the sign of
						// BaseQuantitySBO inverted: planned 10 and base -2 give 20. Other postings
						// scale the line's planned in-house quantity by the multipliers: 30 times
						// 0.4 gives 12 completed.
						if (pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StartJob)
						{							
							row.CompletedQuantity = prodOrderOperation.PlannedQuantity * -milestonedProduct.BaseQuantitySBO;
							row.RejectedQuantity = 0.0M;
						}
						else
						{
							row.CompletedQuantity = milestonedProduct.PlannedInhouseQuantityTrans * unrejectedMultiplier;
							row.RejectedQuantity = milestonedProduct.PlannedInhouseQuantityTrans * rejectedMultiplier;

							// WIP output lines also add the totals already booked for this work
							// center and operation, again multiplied by the negated base quantity.
							// The two calls differ only in their first flag; one feeds the
							// completed total and the other the rejected total.
							if (milestonedProduct.MilestoneType == Table.VVMilestoneTypeEnum.WipMaterialOutput)
							{
								row.CompletedQuantity += (-milestonedProduct.BaseQuantitySBO)
									* TotalCompletedOrRejectedQuantityBookedForWorkCenterAndOperationIDInner(dal, tx,
										pdcBooking.WorkCenter, pdcBooking.ProductionOrderOperationID,
										false, true, false);
								row.RejectedQuantity += (-milestonedProduct.BaseQuantitySBO)
									* TotalCompletedOrRejectedQuantityBookedForWorkCenterAndOperationIDInner(dal, tx,
										pdcBooking.WorkCenter, pdcBooking.ProductionOrderOperationID,
										true, true, false);
							}
						}
						
						row.ProductionOrderProductLineID = milestonedProduct.BxID;

						// Only byproduct and intermediate rows may appear here. Any other row type
						// throws, which aborts the whole generation; in the transactional callers
						// this rolls back their transaction.
						switch (milestonedProduct.RowType)
						{
							case Table.VVBOMRowTypeEnum.Byproduct:
								row.ProductType = Table.VVProductTypeEnum.Byproduct;
								break;
							case Table.VVBOMRowTypeEnum.IntermediateProduct:
								row.ProductType = Table.VVProductTypeEnum.IntermediateProduct;
								break;
							default:
								throw new Exception("Invalid row type " + milestonedProduct.RowType + " for product "
									+ milestonedProduct.ItemNoSBO + " DocEntry: " + milestonedProduct.DocumentAbsoluteEntrySBO
									+ " BxID: " + milestonedProduct.BxID);
						}

						row.ProductionOrderOperationID = prodOrderLine.BxID;
						BxCoreUtility.SetCodeAndName(row, lineNumber++, true);

						receivedProducts.AddPDCProductQuantitiesRow(row);
					}

					// The order's main product is received only when its milestone group matches
					// the operation's and the posting code fits its milestone type. Material pairs
					// with StartJob, WIP output with EndJob or StafetteTransfer, and Product with
					// StartBreak, EndJob, Cancel or StafetteTransfer. Because && binds tighter
					// than ||, each type pairs only with its own codes.
					if (prodOrd.MilestoneGroup == prodOrderLine.MilestoneGroup
						&& (prodOrd.MilestoneType == Table.VVMilestoneTypeEnum.Material
								&& pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StartJob
							|| prodOrd.MilestoneType == Table.VVMilestoneTypeEnum.WipMaterialOutput
								&& (pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.EndJob
									|| pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StafetteTransfer)
							|| prodOrd.MilestoneType == Table.VVMilestoneTypeEnum.Product
								&& (pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StartBreak
									|| pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.EndJob
									|| pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.Cancel
									|| pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StafetteTransfer)))
					{
						Table.PDCProductQuantitiesRow row = receivedProducts.NewPDCProductQuantitiesRow();

						if (!BxCoreUtility.IsEmpty(pdcBooking.Code))
							row.BookingCode = pdcBooking.Code;

						row.ProductCode = prodOrd.ItemNoSBO;							
						
						// StartJob uses the order's BaseQuantity without the sign inversion
						// applied to product lines.
						if (pdcBooking.PostingCode == Table.VVPDCPostingCodeEnum.StartJob)
						{							
							row.CompletedQuantity = prodOrderOperation.PlannedQuantity * prodOrd.BaseQuantity;
							row.RejectedQuantity = 0.0M;
						}
						else
						{
							// Multiplying back by the same divisor recovers the booked amounts: an
							// in-house quantity of 10 times 0.4 gives 4 completed.
							if (prodOrderOperation.IsOutsourced)
							{
								row.CompletedQuantity = prodOrderOperation.InHouseQuantity * unrejectedMultiplier;
								row.RejectedQuantity = prodOrderOperation.InHouseQuantity * rejectedMultiplier;
							}							
							else
							{
								row.CompletedQuantity = prodOrderOperation.PlannedQuantity * unrejectedMultiplier;
								row.RejectedQuantity = prodOrderOperation.PlannedQuantity * rejectedMultiplier;
							}

							// For WIP output the totals already booked are added unscaled, unlike
							// product lines, which multiply them by the negated base quantity.
							if (prodOrd.MilestoneType == Table.VVMilestoneTypeEnum.WipMaterialOutput)
							{
								row.CompletedQuantity += TotalCompletedOrRejectedQuantityBookedForWorkCenterAndOperationIDInner(dal, tx,
									pdcBooking.WorkCenter, pdcBooking.ProductionOrderOperationID,
									false, true, false);
								row.RejectedQuantity += TotalCompletedOrRejectedQuantityBookedForWorkCenterAndOperationIDInner(dal, tx,
									pdcBooking.WorkCenter, pdcBooking.ProductionOrderOperationID,
									true, true, false);
							}
						}
						
						row.ProductionOrderProductLineID = prodOrd.BxID;
						row.ProductType = Table.VVProductTypeEnum.MainProduct;
						row.ProductionOrderOperationID = prodOrderLine.BxID;
						BxCoreUtility.SetCodeAndName(row, lineNumber++, true);

						receivedProducts.AddPDCProductQuantitiesRow(row);
					}
				}
			}
		}

		/// <summary>
		/// Overload without an allocation callback.
		/// </summary>
		public virtual void PDCBookingAddStartJobIfNeeded(
				BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow booking, bool processNow)
		{
			PDCBookingAddStartJobIfNeeded(session, booking, processNow, null);
		}

		/// <summary>
		/// Creates the start job in its own committed transaction and, when processNow is set,
		/// processes it only after that transaction has been disposed.
		/// </summary>
		public virtual void PDCBookingAddStartJobIfNeeded(
				BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow booking, bool processNow,
				FreeAllocationForOperationDelegate freeAllocationForOperation)
		{
			Table.PDCBookingRow startBooking = null;

			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETTransaction(dal, session))
				{
					try
					{
						startBooking = PDCBookingAddStartJobIfNeededInner(dal, tx, booking);
						if (startBooking != null)
						{
							// Rereads the created booking within the same transaction, so
							// processing works with the row as stored.
							startBooking = PDCBookingGetByCodeInner(dal, tx, startBooking.Code);
						}
						tx.Commit();
					}
					catch (Exception ex)
					{
						tx.Rollback();
						// The rollback runs before rethrowing, so a start job that failed partway
						// is not kept.
						throw new Exception(ex.Message, ex);
					}
				}
			}

			// The processing result and message are discarded here, so a failed start job does not
			// stop the caller; PDCBookingProcess records any error on the booking itself.
			if (processNow && startBooking != null)
			{
				string message;
				PDCBookingProcess(session, startBooking, out message, freeAllocationForOperation);
			}
		}

		/// <summary>
		/// Returns the new start-job booking, or null when the posting code is neither EndJob nor
		/// StartBreak or a start job already exists for the work center and operation.
		/// </summary>
		public virtual Table.PDCBookingRow PDCBookingAddStartJobIfNeededInner(
			BxPPSDALModule dal, BxIADONETTransaction tx,
			Table.PDCBookingRow booking)
		{
			Table.PDCBookingRow startBooking = null;

			if (booking.PostingCode == Table.VVPDCPostingCodeEnum.EndJob
				|| booking.PostingCode == Table.VVPDCPostingCodeEnum.StartBreak)
			{
				if (!PDCBookingHasStartJobByWorkCenterAndOperationIDInner(dal, tx,
						booking.WorkCenter, booking.ProductionOrderOperationID, false))
				{
					Table.PDCBookingDataTable newBookingData = Table.Me.NewPDCBookingDataTable();
					startBooking = newBookingData.NewPDCBookingRow();
					
					BxCoreUtility.SetCodeAndName(startBooking, 1, true);
					startBooking.EmployeeID = booking.EmployeeID;
					startBooking.EmployeeNameTrans = booking.EmployeeNameTrans;
					startBooking.AllocationCode = booking.AllocationCode;
					startBooking.WorkCenter = booking.WorkCenter;

					startBooking.WorkCenterNameTrans = booking.WorkCenterNameTrans;
					startBooking.ProductionOrderDocEntry = booking.ProductionOrderDocEntry;
					startBooking.ProductionOrderDocLine = booking.ProductionOrderDocLine;
					startBooking.ProductionOrderDocNum = booking.ProductionOrderDocNum;
					startBooking.ProductionOrderID = booking.ProductionOrderID;
					startBooking.ProductionOrderOperationID = booking.ProductionOrderOperationID;
					startBooking.OperationCode = booking.OperationCode;
					startBooking.OperationNameTrans = booking.OperationNameTrans;
					startBooking.TimeUoMTrans = booking.TimeUoMTrans;
					startBooking.PostingCode = Table.VVPDCPostingCodeEnum.StartJob;
					// Quantities and durations are zero, so the start job itself reports no output
					// or time.
					startBooking.CompletedQuantity = 0.0M;
					startBooking.RejectedQuantity = 0.0M;
					startBooking.MachineDuration = 0.0M;
					startBooking.PersonDuration = 0.0M;
					startBooking.ConvertedMachineDurationTrans = 0.0M;
					startBooking.ConvertedPersonDurationTrans = 0.0M;

					// Back-dates the start by the booking's MachineDuration, taken as seconds and
					// truncated: posted at 10:30 with 900.7 gives 10:15. Only hour and minute are
					// kept, so seconds are dropped.
					DateTime originalPostingDateTime = BxCoreUtility.JoinDateTimeComposite(
						booking.PostingDate, booking.PostingTime);
					int diffMachineDur = (int)booking.MachineDuration;
					DateTime startPostingDateTime = originalPostingDateTime.Subtract(
						new TimeSpan(0, 0, diffMachineDur));

					startBooking.PostingDate = new DateTime(
						startPostingDateTime.Year, startPostingDateTime.Month, startPostingDateTime.Day);
					startBooking.PostingTime = new BxTime(startPostingDateTime.Hour, startPostingDateTime.Minute);
					startBooking.InventoryProcessState = booking.InventoryProcessState;

					newBookingData.AddPDCBookingRow(startBooking);

					Table.PDCSerialBatchDataTable serialBatchNumbers;
					Table.PDCMaterialQuantitiesDataTable issuedMaterials;
					Table.PDCProductQuantitiesDataTable receivedProducts;

					// The start job's quantities come from the same generator. With the StartJob
					// code, materials are issued at full planned quantities and products at their
					// planned output.
					PDCBookingGenerateQuantitiesInner(dal, tx, new List<Table.PDCBookingRow> { startBooking },
						out serialBatchNumbers, out issuedMaterials, out receivedProducts);

					// No operation parameters or user-defined field values are stored for a
					// generated start job.
					PDCBookingCreateInner(dal, tx, startBooking, serialBatchNumbers, issuedMaterials, receivedProducts,
						null, null);
				}
			}

			return startBooking;
		}
		
		/// <summary>
		/// Checks approval up front, then uses the main overload without an allocation callback.
		/// </summary>
		public virtual bool PDCBookingProcess(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, out string message,
				int numberOfTries = 1, int waitBetweenTriesInMSec = 1000)
		{
			if (pdcBooking.NeedsApproval && !pdcBooking.IsApproved)
			{
				message = null;
				return false;
			}

			return PDCBookingProcess(session, pdcBooking, out message, null,
				numberOfTries, waitBetweenTriesInMSec);
		}

		/// <summary>
		/// Posts a booking to inventory, retrying after COM failures, and returns true only when no
		/// message remains. A booking that needs approval and lacks it returns false with a null
		/// message, and nothing is recorded.
		/// </summary>
		public virtual bool PDCBookingProcess(BxDALInterfaces.BxDBConnectionParams session, Table.PDCBookingRow pdcBooking,
				out string message, FreeAllocationForOperationDelegate freeAllocationForOperation,
				int numberOfTries = 1, int waitBetweenTriesInMSec = 1000)
		{
			message = null;
			if (pdcBooking.NeedsApproval && !pdcBooking.IsApproved)
			{
				message = null;
				return false;
			}

			int tries = 0;
			bool done = false;

			// Only COMException triggers another attempt; any other exception ends the loop with
			// its text as the message. With numberOfTries 3 there are at most three attempts and
			// two waits. With 0 or less the loop never runs and the method returns true without
			// posting.
			while (tries < numberOfTries && !done)
			{
				try
				{
					// A non-empty returned message is treated as a failure below, even though no
					// exception occurred.
					message = PDCBookingPerformInventoryTransactionsAndUpdateStatistics(session, pdcBooking);
					done = true;
				}
				catch (Exception ex)
				{
					message = ex.ToString();

					if (ex is COMException)
					{
						tries++;

						if (tries < numberOfTries)
						{
							try
							{
								// Drops the cached shared company for this database before the
								// next attempt. If this step or the wait throws, retries stop and
								// the last message stands.
								BxSBODITransactionCache.Me.RemoveFromSharedCompanies(session.CompanyDB);

								BxCoreUtility.DebugWriteLine(string.Format("PDC Processor failed to"
										+ " process a booking with a code {0}. Tries: {1}",
									pdcBooking.Code, tries));
								System.Threading.Thread.Sleep(waitBetweenTriesInMSec);
							}
							catch
							{
								done = true;
							}
						}
					}
					else
					{
						done = true;
					}
				}
			}

			// Any message, whether from an exception or returned by the posting step, is stored on
			// the booking as its processing error.
			if (!BxCoreUtility.IsEmpty(message))
			{
				PDCBookingSetInventoryProcessError(session, pdcBooking, message);
			}
			else
			{
				// Allocations are freed only after success, when a callback was given and the
				// auto-release user query returns true for this booking.
				if (freeAllocationForOperation != null)
				{
					if (UserQueryExecute_PDCAutoReleaseOperationAllocations(session, pdcBooking))
					{
						BxPPSDataObjectSet.ProductionOrderOperationObjectRow prodOrderOperation =
							ProdOrderOperationGetByCode(session, pdcBooking.ProductionOrderOperationID);
						freeAllocationForOperation(prodOrderOperation);
					}
				}
			}

			return BxCoreUtility.IsEmpty(message);
		}
		
		/// <summary>
		/// Overload without a callback or operation parameters.
		/// </summary>
		public virtual bool PDCBookingCreateAndProcess(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, Table.PDCSerialBatchDataTable serialBatchNumbers,
				Table.PDCMaterialQuantitiesDataTable usedMaterials,
				Table.PDCProductQuantitiesDataTable issuedProducts,
				BxDictionary<string, object> udfValues,
				out string message, out string pdcBookingCode)
		{
			return PDCBookingCreateAndProcess(session, pdcBooking, serialBatchNumbers,
				usedMaterials, issuedProducts, null, udfValues,
				out message, out pdcBookingCode);
		}

		/// <summary>
		/// Overload without user-defined field values, operation parameters or a callback.
		/// </summary>
		[InterfaceForPDCImporter]
		public virtual bool PDCBookingCreateAndProcess(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, Table.PDCSerialBatchDataTable serialBatchNumbers,
				Table.PDCMaterialQuantitiesDataTable usedMaterials,
				Table.PDCProductQuantitiesDataTable issuedProducts,
				out string message, out string pdcBookingCode)
		{
			return PDCBookingCreateAndProcess(session, pdcBooking, serialBatchNumbers, usedMaterials, 
				issuedProducts, out message, out pdcBookingCode, null);
		}

		/// <summary>
		/// Overload without operation parameters or user-defined field values.
		/// </summary>
		public virtual bool PDCBookingCreateAndProcess(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, Table.PDCSerialBatchDataTable serialBatchNumbers,
				Table.PDCMaterialQuantitiesDataTable usedMaterials,
				Table.PDCProductQuantitiesDataTable issuedProducts,
				out string message, out string pdcBookingCode,
				FreeAllocationForOperationDelegate freeAllocationForOperation)
		{
			return PDCBookingCreateAndProcess(session, pdcBooking, serialBatchNumbers, usedMaterials, 
				issuedProducts, null, null, out message, out pdcBookingCode, freeAllocationForOperation);
		}
		
		/// <summary>
		/// Numbers every journal row from the sequence service, replacing any existing code, and
		/// writes the table in the given transaction. This method does not commit.
		/// </summary>
		public void QualityAssuranceJournalAdd(BxDALInterfaces.BxIDALTransaction tx,
				Table.QualityAssuranceJournalDataTable qaJournalTable)
		{
			BxDALInterfaces.BxISequenceService sequenceService = BxPPS_BLLModulesManager.Get(
				tx.DBConnectionParams).GetSequenceService();

			foreach (Table.QualityAssuranceJournalRow qaJournalRow in qaJournalTable)
			{
				BxCoreUtility.SetCodeAndName(qaJournalRow, sequenceService.GetNextNumber(), false);
				BxCoreUtility.SetRowStateAddedOrModified(qaJournalRow, false);
			}

			tx.UpdateUserTable(qaJournalTable);
		}
		
		/// <summary>
		/// Adds journal rows without a head, in a new transaction.
		/// </summary>
		public void QualityAssuranceJournalAdd(BxDALInterfaces.BxDBConnectionParams session,
				Table.QualityAssuranceJournalDataTable qaJournalTable)
		{
			QualityAssuranceJournalAdd(session, null, qaJournalTable);
		}

		public void QualityAssuranceJournalAdd(BxDALInterfaces.BxDBConnectionParams session,
				Table.QualityAssuranceJournalHeadDataTable qaJournalHeadTable,
				Table.QualityAssuranceJournalDataTable qaJournalTable)
		{
			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETTransaction(dal, session))
				{
					try
					{
						// Only the first head row is used. A code starting with "-" marks that row
						// as not yet numbered: it gets the next sequence number and every journal
						// row is linked to it. Any other code is kept, and the journal rows' head
						// codes stay as given. An empty head table throws on index 0.
						if (qaJournalHeadTable != null)
						{
							if (qaJournalHeadTable[0].Code.StartsWith("-"))
							{
								BxDALInterfaces.BxISequenceService sequenceService = BxPPS_BLLModulesManager.Get(
									tx.DBConnectionParams).GetSequenceService();

								BxCoreUtility.SetCodeAndName(qaJournalHeadTable[0], sequenceService.GetNextNumber(), false);
								foreach (Table.QualityAssuranceJournalRow qaJournalRow in qaJournalTable)
								{
									qaJournalRow.QAJournalHeadCode = qaJournalHeadTable[0].Code;
								}
							}
		
							// The head is written before the journal rows in the same transaction,
							// so both commit or roll back together.
							tx.UpdateUserTable(qaJournalHeadTable);
						}
						
						QualityAssuranceJournalAdd(tx, qaJournalTable);

						tx.Commit();
					}
					catch (Exception ex)
					{
						tx.Rollback();
						throw new Exception(ex.Message, ex);
					}
				}
			}
		}

		/// <summary>
		/// Overload without a callback.
		/// </summary>
		public virtual bool PDCBookingCreateAndProcess(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, Table.PDCSerialBatchDataTable serialBatchNumbers,
				Table.PDCMaterialQuantitiesDataTable usedMaterials,
				Table.PDCProductQuantitiesDataTable issuedProducts,
				Table.PDCOperationParametersDataTable pdcParameters,
				BxDictionary<string, object> udfValues,
				out string message, out string pdcBookingCode)
		{
			return PDCBookingCreateAndProcess(session, pdcBooking, serialBatchNumbers,
				usedMaterials, issuedProducts, pdcParameters, udfValues,
				out message, out pdcBookingCode, null);
		}

		/// <summary>
		/// Adds and processes any missing start job first, then creates the booking in its own
		/// transaction, reads it back by its new code and processes it. The start job stays
		/// committed even if later steps fail, and its processing result does not affect the
		/// returned value.
		/// </summary>
		public virtual bool PDCBookingCreateAndProcess(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, Table.PDCSerialBatchDataTable serialBatchNumbers,
				Table.PDCMaterialQuantitiesDataTable usedMaterials,
				Table.PDCProductQuantitiesDataTable issuedProducts,
				Table.PDCOperationParametersDataTable pdcParameters,
				BxDictionary<string, object> udfValues,
				out string message, out string pdcBookingCode,
				FreeAllocationForOperationDelegate freeAllocationForOperation)
		{
			PDCBookingAddStartJobIfNeeded(session, pdcBooking, true, freeAllocationForOperation);

			pdcBookingCode = PDCBookingCreate(session, pdcBooking, serialBatchNumbers,
				usedMaterials, issuedProducts, pdcParameters, udfValues);
			// The passed row is replaced by the stored one, so processing sees the saved state
			// under the returned code.
			pdcBooking = PDCBookingGetByCode(session, pdcBookingCode);
			return PDCBookingProcess(session, pdcBooking, out message, freeAllocationForOperation);
		}

		/// <summary>
		/// Creates the booking with its quantities in one transaction and returns the code it was
		/// stored under; nothing is processed here.
		/// </summary>
		public virtual string PDCBookingCreate(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, Table.PDCSerialBatchDataTable serialBatchNumbers,
				Table.PDCMaterialQuantitiesDataTable usedMaterials,
				Table.PDCProductQuantitiesDataTable issuedProducts,
				Table.PDCOperationParametersDataTable pdcParameters, BxDictionary<string, object> udfValues)
		{
			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETTransaction(dal, session))
				{
					try
					{
						string pdcBookingCode = PDCBookingCreateInner(dal, tx, pdcBooking,
							serialBatchNumbers, usedMaterials, issuedProducts, pdcParameters, udfValues);

						tx.Commit();
						return pdcBookingCode;
					}
					catch (Exception ex)
					{
						tx.Rollback();
						throw new Exception(ex.Message, ex);
					}
				}
			}
		}

		/// <summary>
		/// Follows the same transaction pattern as PDCBookingCreate, applied to an existing
		/// booking; nothing is processed here.
		/// </summary>
		public virtual void PDCBookingUpdate(BxDALInterfaces.BxDBConnectionParams session,
				Table.PDCBookingRow pdcBooking, Table.PDCSerialBatchDataTable serialBatchNumbers,
				Table.PDCMaterialQuantitiesDataTable usedMaterials,
				Table.PDCProductQuantitiesDataTable issuedProducts,
				Table.PDCOperationParametersDataTable pdcParameters, BxDictionary<string, object> udfValues)
		{
			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETTransaction(dal, session))
				{
					try
					{
						PDCBookingUpdateInner(dal, tx, pdcBooking,
							serialBatchNumbers, usedMaterials, issuedProducts, pdcParameters, udfValues);

						tx.Commit();
					}
					catch (Exception ex)
					{
						tx.Rollback();
						throw new Exception(ex.Message, ex);
					}
				}
			}
		}

	};

	#endregion

}
