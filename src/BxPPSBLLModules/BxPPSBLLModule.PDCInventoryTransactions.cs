/*
 * Turns one production-data-collection booking into inventory documents and keeps the bookkeeping
 * around that processing. Product and material quantity rows are first turned into request lines,
 * one table per document type, by InventoryTransactions_HeaderByProducts and
 * InventoryTransactions_Materials. Both draw from one shared integer counter, which they pass in
 * and return, so line and serial/batch codes stay distinct across all the tables.
 * InventoryTransactions_ExecutingInventoryTransactions then posts the filled tables in a fixed
 * order and stops at the first error. The remaining methods record a failed processing attempt on
 * the booking, read and write operation parameters by booking code, and stamp processor run time
 * into configuration.
 */
using System;
using System.Collections.Generic;

using BxDALInterfaces;
using BxLibCore;
using BxPPS_DAL;
using BxPPSDALModules;
using BxPPSDataSets;
using BxPPSLocalization;

using BxPPSDataObjectSet = BxPPSDataSets.DataObjects.BxPPSDataObjectSet;


namespace BxPPSBLLModules
{
	public partial class BxPPSBLLModule : BxBLLModule
	{
		/// <summary>
		/// Connection settings held by the module and exposed read-only through DBConnectionParams.
		/// </summary>
		BxDBConnectionParams m_DBConnectionParams;

		public BxDBConnectionParams DBConnectionParams
		{
			get { return m_DBConnectionParams; }
		}

		/// <summary>
		/// Data-access module held by the module and exposed read-only through DAL.
		/// </summary>
		BxPPSDALModule m_DAL;

		public BxPPSDALModule DAL
		{
			get { return m_DAL; }
		}

		/// <summary>
		/// Prepended to booking.Code to form the reference of every document posted for a booking.
		/// The prefixes below go in front of the document comment, so each document shows which
		/// step of the booking produced it.
		/// </summary>
		public virtual string BXPREFIX_BXP { get { return "BP"; } } //BoxPlatform
		public virtual string BXPREFIX_PDCMaterialsIssue { get { return "M."; } }
		public virtual string BXPREFIX_PDCGoodsIssue { get { return "G."; } }
		public virtual string BXPREFIX_PDCGoodsIssueAdjust { get { return "GA."; } }
		public virtual string BXPREFIX_PDCMainProductReceipt { get { return "MP."; } }
		public virtual string BXPREFIX_PDCByUfProductReceipt { get { return "OP."; } }
		public virtual string BXPREFIX_ReceiptFromProductionGoodsIssueAdjust { get { return "RA."; } }
		public virtual string BXPREFIX_OutsourcingGoodsIssueAdjust { get { return "OA."; } }


		/// <summary>
		/// Posts the request tables as documents in a fixed order: main-product receipt,
		/// by/uf-product receipt, issue for production, goods issue, then adjustment goods issue.
		/// Each step runs only if its table has rows and no earlier step set errorMessage, so a
		/// failure skips every later document. Every error is appended to result for the caller.
		/// All documents share one document time, the booking's posting date and the reference "BP"
		/// plus booking.Code. The serial/batch table is passed to every step whole; rows are tied
		/// to their lines by request codes.
		/// </summary>
		void InventoryTransactions_ExecutingInventoryTransactions(BxPPSDataSet.PDCBookingRow booking, BxPPSDALModule dal, BxIADONETTransaction atx,
			ref string result, BxISBODITransaction stx,
			BxPPSDataSet.IssueForProductionLineRequestDataTable issueForProdLines,
			BxPPSDataSet.GoodsIssueLineRequestDataTable goodsIssueLines,
			BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable receiptFromProdMainProducts,
			BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestDataTable receiptFromProdByUfProducts,
			BxPPSDataSet.GoodsIssueLineRequestDataTable goodsIssueAdjustmentLines,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches)
		{
			// Taken once so every document of this booking carries the same time.
			DateTime docTime = stx.DBConnectionParams.GetDateTimeNow();

			string errorMessage = null;

			// bookingComment goes into the comments of the receipts and issues. adjustmentComment is
			// built from a separate format and is used only for the adjustment goods issue.
			string bookingComment = L.PDCBookingForProductionOrderOperationFormat(booking.ProductionOrderDocNum, booking.ProductionOrderOperationID);
			string adjustmentComment = L.PDCStockAdjustmentForProductionOrderOperationFormat(booking.ProductionOrderDocNum, booking.ProductionOrderOperationID);


			// errorMessage is still null here, so the first step only depends on whether the table
			// has rows.
			if (errorMessage == null)
			{
				if (receiptFromProdMainProducts.Count > 0)
				{
					// Comment becomes e.g. "MP." followed by the formatted booking text.
					dal.ReceiptFromProductionMainProduct(stx, receiptFromProdMainProducts, issueReceiptLineSerialBatches,
						BxCoreUtility.NULL_Int, docTime, BXPREFIX_BXP + booking.Code, BXPREFIX_PDCMainProductReceipt + bookingComment, null,
						false, ref errorMessage, booking.PostingDate, GetDocumentNumberingSeries_ReceiptFromProduction(stx));

					AppendResult(ref result, errorMessage);
				}
			}
			if (errorMessage == null)
			{
				if (receiptFromProdByUfProducts.Count > 0)
				{
					dal.ReceiptFromProductionByOrUfProduct(stx, receiptFromProdByUfProducts, issueReceiptLineSerialBatches,
						BxCoreUtility.NULL_Int, docTime, BXPREFIX_BXP + booking.Code, BXPREFIX_PDCByUfProductReceipt + bookingComment, null,
						false, ref errorMessage, booking.PostingDate, GetDocumentNumberingSeries_ReceiptFromProduction(stx));

					AppendResult(ref result, errorMessage);
				}
			}
			if (errorMessage == null)
			{
				if (issueForProdLines.Count > 0)
				{
					// Unlike the DAL calls, this passes errorMessage as out, so it is reassigned
					// here rather than carried in.
					IssueForProduction(atx, stx, issueForProdLines, issueReceiptLineSerialBatches, booking.ProductionOrderDocEntry, BxCoreUtility.NULL_Int,
						docTime, BXPREFIX_BXP + booking.Code, BXPREFIX_PDCMaterialsIssue + bookingComment, null,
						false, out errorMessage, booking.PostingDate, GetDocumentNumberingSeries_IssueForProduction(stx), null, null);

					AppendResult(ref result, errorMessage);
				}
			}
			if (errorMessage == null)
			{
				if (goodsIssueLines.Count > 0)
				{
					dal.GoodsIssue(stx, goodsIssueLines, issueReceiptLineSerialBatches,
						docTime, BXPREFIX_BXP + booking.Code, BXPREFIX_PDCGoodsIssue + bookingComment, null,
						false, ref errorMessage, booking.PostingDate, GetDocumentNumberingSeries_GoodsIssue(stx));

					AppendResult(ref result, errorMessage);
				}
			}
			if (errorMessage == null)
			{
				if (goodsIssueAdjustmentLines.Count > 0)
				{
					// Uses the same GoodsIssue call and numbering series as the ordinary goods
					// issue, but with its own line table, the "GA." prefix and the adjustment
					// comment.
					dal.GoodsIssue(stx, goodsIssueAdjustmentLines, issueReceiptLineSerialBatches,
						docTime, BXPREFIX_BXP + booking.Code, BXPREFIX_PDCGoodsIssueAdjust + adjustmentComment, null,
						false, ref errorMessage, booking.PostingDate, GetDocumentNumberingSeries_GoodsIssue(stx));

					AppendResult(ref result, errorMessage);
				}
			}
		}


		int InventoryTransactions_HeaderByProducts(BxDBConnectionParams session, BxPPSDALModule dal, BxIADONETTransaction atx,
			// Serial batch data:
			BxDictionary<string, BxPPSDataObjectSet.ProductionOrders_LinesObjectRow> previousByUfProductsLines,
			BxPPSDataSet.PDCProductQuantitiesDataTable pdcProductsThisBooking,
			BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchesThisBooking,
			int code,
			BxPPSDataSet.GoodsIssueLineRequestDataTable goodsIssueLines,
			BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable receiptFromProdMainProducts,
			BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestDataTable receiptFromProdByUfProducts,
			BxPPSDataSet.GoodsIssueLineRequestDataTable goodsIssueAdjustmentLines,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches)
		{
			string whcode;
			string rejWhcode;
			foreach (BxPPSDataSet.PDCProductQuantitiesRow dr in pdcProductsThisBooking.Rows)
			{
				// Looks up both the normal and the rejected warehouse for the product line.
				// Completed quantities go to the first and rejected quantities to the second.
				ProdOrderProductGetWarehousesForBxID(session, dr.ProductionOrderProductLineID,
					out whcode, out rejWhcode);

				if (dr.ProductType == BxPPSDataSet.VVProductTypeEnum.Main)
				{
					// A positive completed quantity is received. A negative one is taken back out
					// by a goods issue of the absolute value, e.g. -3 becomes an issue of 3. Zero
					// produces no line.
					if (dr.CompletedQuantity > decimal.Zero)
					{
						BxPPSDataSet.ReceiptFromProductionMainProductLineRequestRow rfmpl = receiptFromProdMainProducts.NewReceiptFromProductionMainProductLineRequestRow();
						rfmpl.ProductionOrderDocNumTrans = dr.ProdOrderDocEntry;
						rfmpl.WarehouseTrans = whcode;
						rfmpl.QuantityTrans = dr.CompletedQuantity;
						rfmpl.RejectedTrans = false;
						rfmpl.Code = rfmpl.Name = code.ToString();
						code++;
						receiptFromProdMainProducts.AddReceiptFromProductionMainProductLineRequestRow(rfmpl);

						AddSerialBatchForReceiptFromProd(dr, pdcSerialBatchesThisBooking,
							issueReceiptLineSerialBatches, rfmpl.Code, ref code, rfmpl.RejectedTrans);
					}
					else if (dr.CompletedQuantity < decimal.Zero)
					{
						BxPPSDataSet.GoodsIssueLineRequestRow gl = goodsIssueLines.NewGoodsIssueLineRequestRow();
						gl.ItemCodeTrans = dr.ProductCode;
						gl.QuantityTrans = -dr.CompletedQuantity;
						gl.WarehouseTrans = whcode;
						gl.Code = gl.Name = code.ToString();
						code++;
						goodsIssueLines.AddGoodsIssueLineRequestRow(gl);

						// Must follow code++ directly: the helper finds this line's code as code -
						// 1.
						AddSerialBatchForGoodsIssue(dr, pdcSerialBatchesThisBooking,
							issueReceiptLineSerialBatches, ref code);
					}

					// Rejected quantity is only ever received, into the rejected warehouse. A zero
					// or negative value produces no line.
					if (dr.RejectedQuantity > decimal.Zero)
					{
						BxPPSDataSet.ReceiptFromProductionMainProductLineRequestRow rfmpl = receiptFromProdMainProducts.NewReceiptFromProductionMainProductLineRequestRow();
						rfmpl.ProductionOrderDocNumTrans = dr.ProdOrderDocEntry;
						rfmpl.WarehouseTrans = rejWhcode;
						rfmpl.QuantityTrans = dr.RejectedQuantity;
						rfmpl.RejectedTrans = true;
						rfmpl.Code = rfmpl.Name = code.ToString();
						code++;
						receiptFromProdMainProducts.AddReceiptFromProductionMainProductLineRequestRow(rfmpl);

						AddSerialBatchForReceiptFromProd(dr, pdcSerialBatchesThisBooking,
							issueReceiptLineSerialBatches, rfmpl.Code, ref code, rfmpl.RejectedTrans);
					}
				}
				else
				{
					// Non-main products follow the same positive/negative split, but receipt lines
					// are keyed by item code and also carry the WIP inventory account for the
					// target warehouse.
					if (dr.CompletedQuantity > decimal.Zero)
					{
						BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestRow rfbyofl = receiptFromProdByUfProducts.NewReceiptFromProductionByOrUfProductLineRequestRow();
						rfbyofl.ProductCodeTrans = dr.ProductCode;
						rfbyofl.WarehouseTrans = whcode;
						rfbyofl.QuantityTrans = dr.CompletedQuantity;
						rfbyofl.RejectedTrans = false;
						rfbyofl.AccountCodeTrans = dal.ItemGetWIPInventoryAccount(atx, dr.ProductCode, whcode);
						// Unit price is set only when the item has a non-empty average/standard
						// price; otherwise the field is left unset.
						BxPPSDataSet.ItemsRow item = ItemsGetByItemCode_InTX(atx, dr.ProductCode, true);
						if (!item.AvgStdPriceSBO.IsEmpty()) rfbyofl.UnitPriceTrans = item.AvgStdPriceSBO;
						rfbyofl.Code = rfbyofl.Name = code.ToString();
						code++;
						receiptFromProdByUfProducts.AddReceiptFromProductionByOrUfProductLineRequestRow(rfbyofl);

						AddSerialBatchForReceiptFromProd(dr, pdcSerialBatchesThisBooking, issueReceiptLineSerialBatches,
							rfbyofl.Code, ref code, rfbyofl.RejectedTrans);
					}
					else if (dr.CompletedQuantity < decimal.Zero)
					{
						BxPPSDataSet.GoodsIssueLineRequestRow gl = goodsIssueLines.NewGoodsIssueLineRequestRow();
						gl.ItemCodeTrans = dr.ProductCode;
						gl.QuantityTrans = -dr.CompletedQuantity;
						gl.WarehouseTrans = whcode;
						gl.Code = gl.Name = code.ToString();
						code++;
						goodsIssueLines.AddGoodsIssueLineRequestRow(gl);

						AddSerialBatchForGoodsIssue(dr, pdcSerialBatchesThisBooking,
							issueReceiptLineSerialBatches, ref code);
					}

					if (dr.RejectedQuantity > decimal.Zero)
					{
						BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestRow rfbyofl = receiptFromProdByUfProducts.NewReceiptFromProductionByOrUfProductLineRequestRow();
						rfbyofl.ProductCodeTrans = dr.ProductCode;
						rfbyofl.WarehouseTrans = rejWhcode;
						rfbyofl.QuantityTrans = dr.RejectedQuantity;
						rfbyofl.RejectedTrans = true;
						rfbyofl.AccountCodeTrans = dal.ItemGetWIPInventoryAccount(atx, dr.ProductCode, rejWhcode);
						BxPPSDataSet.ItemsRow item = ItemsGetByItemCode_InTX(atx, dr.ProductCode, true);
						if (!item.AvgStdPriceSBO.IsEmpty()) rfbyofl.UnitPriceTrans = item.AvgStdPriceSBO;
						rfbyofl.Code = rfbyofl.Name = code.ToString();
						code++;
						receiptFromProdByUfProducts.AddReceiptFromProductionByOrUfProductLineRequestRow(rfbyofl);

						AddSerialBatchForReceiptFromProd(dr, pdcSerialBatchesThisBooking, issueReceiptLineSerialBatches,
							rfbyofl.Code, ref code, rfbyofl.RejectedTrans);
					}
				}
			}

			// Adjustment lines are built only when at least one main-product receipt line exists
			// in the table.
			if (receiptFromProdMainProducts.Count > 0)
			{
				// Opção dos sobreprodutos que põe os sobreprodutos a adjust<(STOCK)>;

				BxPPSDataSet.PDCProductQuantitiesRow mainProductQuantityRow = null;
				foreach (BxPPSDataSet.PDCProductQuantitiesRow dr in pdcProductsThisBooking.Rows)
				{
					if (dr.ProductType == BxPPSDataSet.VVProductTypeEnum.Main)
					{
						mainProductQuantityRow = dr;
						break;
					}
				}

				// Scales each by/uf line by the first Main row, so that row must exist.
				if (mainProductQuantityRow == null) throw new Exception("No Main Product PDC Quantity found!");

				foreach (string id in previousByUfProductsLines.Keys)
				{
					BxPPSDataObjectSet.ProductionOrders_LinesObjectRow solp = previousByUfProductsLines[id];

					BxPPSDataSet.GoodsIssueLineRequestRow gl = goodsIssueAdjustmentLines.NewGoodsIssueLineRequestRow();
					gl.ItemCodeTrans = solp.ItemNoSBO;
					// Quantity is (completed + rejected) of the main product times the negated
					// base quantity. Example: completed 10, rejected 2, base 0.5 gives 12 * -0.5 =
					// -6.
					gl.QuantityTrans = (mainProductQuantityRow.CompletedQuantity + mainProductQuantityRow.RejectedQuantity)
						* -solp.BaseQuantitySBO;
					gl.WarehouseTrans = solp.WarehouseSBO;
					// The account comes from the item and warehouse of the production order line,
					// not from the booking's warehouses.
					gl.AccountCodeTrans = dal.ItemGetWIPInventoryAccount(atx, solp.ItemNoSBO, solp.WarehouseSBO);
					gl.Code = gl.Name = code.ToString();
					code++;

					goodsIssueAdjustmentLines.AddGoodsIssueLineRequestRow(gl);

					AddSerialBatchForGoodsIssueReverseSBO( pdcSerialBatchesThisBooking,
						issueReceiptLineSerialBatches, gl.Code, ref code);
				}
			}

			return code;
		}

		private void AddSerialBatchForGoodsIssueReverseSBO(
			BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchesThisBooking,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches,
			string reqLineCode, ref int code)
		{
		}


		/// <summary>
		/// Fills issue-for-production and by/uf-receipt lines from this booking's material
		/// quantities, using and returning the shared code counter as the product method does.
		/// Positive usage is issued against the production order line found by its material line
		/// ID. Negative usage is received back with the sign flipped, e.g. -2 becomes a receipt of
		/// 2. Zero produces nothing.
		/// </summary>
		int InventoryTransactions_Materials(BxPPSDALModule dal, BxIADONETTransaction atx,
			// Serial batch data:
			BxPPSDataSet.PDCMaterialQuantitiesDataTable pdcMaterialsThisBooking,
			BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchesThisBooking,
			int code,
			BxPPSDataSet.IssueForProductionLineRequestDataTable issueForProdLines,
			BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestDataTable receiptFromProdByUfProducts,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches)
		{
			foreach (BxPPSDataSet.PDCMaterialQuantitiesRow dr in pdcMaterialsThisBooking.Rows)
			{
				if (dr.UsedQuantity > decimal.Zero)
				{
					// The query result's line number ties the issue line to the matching
					// production order document line.
					BxPPSDataObjectSet.ProductionOrders_LinesObjectRow prodOrderline =
						dal.ProdOrderLineQuery(atx, BxModuleBase.ClauseEQ(BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn, dr.ProductionOrderMaterialLineID), null);

					BxPPSDataSet.IssueForProductionLineRequestRow ifpl = issueForProdLines.NewIssueForProductionLineRequestRow();
					ifpl.ProductionOrderDocLineTrans = prodOrderline.LineNumberSBO;
					ifpl.ProductionOrderMaterialLineIDTrans = dr.ProductionOrderMaterialLineID;
					ifpl.QuantityTrans = dr.UsedQuantity;
					// Warehouse is left null on material lines, both issue and receipt.
					ifpl.WarehouseTrans = null;
					ifpl.Code = ifpl.Name = code.ToString();
					code++;
					issueForProdLines.AddIssueForProductionLineRequestRow(ifpl);

					AddSerialBatchForIssueForProd(dr, pdcSerialBatchesThisBooking,
						issueReceiptLineSerialBatches, ifpl.Code, ref code);
				}
				else if (dr.UsedQuantity < decimal.Zero)
				{
					BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestRow rfbyofl = receiptFromProdByUfProducts.NewReceiptFromProductionByOrUfProductLineRequestRow();
					rfbyofl.ProductCodeTrans = dr.MaterialCode;
					rfbyofl.WarehouseTrans = null;
					rfbyofl.QuantityTrans = -dr.UsedQuantity;
					rfbyofl.RejectedTrans = false;
					rfbyofl.Code = rfbyofl.Name = code.ToString();
					code++;
					receiptFromProdByUfProducts.AddReceiptFromProductionByOrUfProductLineRequestRow(rfbyofl);

					// Links the serial/batch rows with the issue-for-production code field, like
					// the issue path, because this helper delegates to
					// AddSerialBatchForIssueForProd.
					AddSerialBatchForReceiptFromProdDisasm(dr, pdcSerialBatchesThisBooking, issueReceiptLineSerialBatches,
						rfbyofl.Code, ref code);
				}
			}

			return code;
		}
		
		#region Auxiliary Processing

		void AddSerialBatchForReceiptFromProdDisasm(
			BxPPSDataSet.PDCMaterialQuantitiesRow dr,
			BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchesThisBooking,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches,
			string reqLineCode, ref int code)
		{
			AddSerialBatchForIssueForProd(dr, pdcSerialBatchesThisBooking,
				issueReceiptLineSerialBatches, reqLineCode, ref code);
		}

		/// <summary>
		/// Copies every material serial/batch row with this item code under reqLineCode, giving
		/// each a fresh code. Product rows are skipped. Rows are matched only by item, so two
		/// material lines with the same item would both collect the same serial/batch rows.
		/// </summary>
		void AddSerialBatchForIssueForProd(
			BxPPSDataSet.PDCMaterialQuantitiesRow dr,
			BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchesThisBooking,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches,
			string reqLineCode, ref int code)
		{
			string itemCode = dr.MaterialCode;

			foreach (BxPPSDataSet.PDCSerialBatchRow r in pdcSerialBatchesThisBooking)
			{
				if (!r.IsForMaterial) continue;
				if (r.ItemCode != itemCode) continue;

				BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow bl =
					issueReceiptLineSerialBatches.NewIssueReceiptLineSerialBatchRequestRow();
				bl.Code = bl.Name = code.ToString();
				code++;

				bl.IssueForProductionLineReqCodeTrans = reqLineCode;

				bl.ItemCodeTrans = r.ItemCode;
				bl.SerialBatchNoTrans = r.SerialBatchNo;
				bl.IsSerialNumberTrans = r.IsSerialNumber;
				bl.QuantityTrans = r.Quantity;

				issueReceiptLineSerialBatches.AddIssueReceiptLineSerialBatchRequestRow(bl);
			}
		}

		/// <summary>
		/// Copies product serial/batch rows whose item matches and whose rejected flag equals
		/// isRejected. This splits one product's numbers between its good and its rejected receipt
		/// line.
		/// </summary>
		void AddSerialBatchForReceiptFromProd(
			BxPPSDataSet.PDCProductQuantitiesRow dr,
			BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchesThisBooking,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches,
			string reqLineCode, ref int code, bool isRejected)
		{
			string itemCode = dr.ProductCode;

			foreach (BxPPSDataSet.PDCSerialBatchRow r in pdcSerialBatchesThisBooking)
			{
				if (r.IsForMaterial) continue;
				if (r.ItemCode != itemCode) continue;
				if (r.IsRejected != isRejected) continue;

				BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow bl =
					issueReceiptLineSerialBatches.NewIssueReceiptLineSerialBatchRequestRow();
				bl.Code = bl.Name = code.ToString();
				code++;

				bl.ReceiveFromProductionLineReqCodeTrans = reqLineCode;

				bl.ItemCodeTrans = r.ItemCode;
				bl.SerialBatchNoTrans = r.SerialBatchNo;
				bl.IsSerialNumberTrans = r.IsSerialNumber;
				bl.QuantityTrans = r.Quantity;

				issueReceiptLineSerialBatches.AddIssueReceiptLineSerialBatchRequestRow(bl);
			}
		}

		/// <summary>
		/// Copies the non-rejected product serial/batch rows for this product under the goods-issue
		/// line just created. The line code comes from the counter rather than a parameter, so the
		/// caller must not draw a code between adding the line and calling this.
		/// </summary>
		void AddSerialBatchForGoodsIssue(BxPPSDataSet.PDCProductQuantitiesRow dr,
			BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchesThisBooking,
			BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches,
			ref int code)
		{
			// The goods-issue line took the counter's value just before this call.
			string reqLineCode = (code - 1).ToString();

			foreach (BxPPSDataSet.PDCSerialBatchRow r in pdcSerialBatchesThisBooking)
			{
				if (r.IsForMaterial) continue;
				if (r.ItemCode != dr.ProductCode) continue;
				if (r.IsRejected) continue;

				BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow bl =
					issueReceiptLineSerialBatches.NewIssueReceiptLineSerialBatchRequestRow();
				bl.Code = bl.Name = code.ToString();
				code++;

				bl.GoodsIssueLineReqCodeTrans = reqLineCode;

				bl.ItemCodeTrans = r.ItemCode;
				bl.SerialBatchNoTrans = r.SerialBatchNo;
				bl.IsSerialNumberTrans = r.IsSerialNumber;
				bl.QuantityTrans = r.Quantity;

				issueReceiptLineSerialBatches.AddIssueReceiptLineSerialBatchRequestRow(bl);
			}
		}

		#endregion // Auxiliary Processing


		/// <summary>
		/// Marks the booking as failed in its own transaction: stores the date (day only), the time
		/// (hour and minute), the Error state and the message, and increases the retry count. A
		/// null retry count is treated as 0, so the first failure stores 1. An empty message is
		/// refused by throwing inside the try, which rolls back and rethrows.
		/// </summary>
		protected virtual void PDCBookingSetInventoryProcessError(BxDBConnectionParams session, BxPPSDataSet.PDCBookingRow booking,
			string errorMessage)
		{
			using (BxISBODITransaction tx = StartSBODITransaction(DAL, session, false))
			{
				try
				{
					if (errorMessage.IsEmpty())
					{
						throw new Exception(L.PDCBookingSetInventoryProcessShouldOnlyBeInvokedWithNonNullErrorMessage);
					}

					DateTime now = tx.DBConnectionParams.GetDateTimeNow();
					booking.InventoryProcessDate = new DateTime(now.Year, now.Month, now.Day);
					booking.InventoryProcessTime = new BxTime(now.Hour, now.Minute);
					booking.InventoryProcessState = BxPPSDataSet.VVPDCProcessStateEnum.Error;
					booking.InventoryProcessError = errorMessage;
					if (BxCoreUtility.IsNullInt(booking.InventoryProcessRetryNumber)) booking.InventoryProcessRetryNumber = 0;
					booking.InventoryProcessRetryNumber = booking.InventoryProcessRetryNumber + 1;

					// Writes the table the booking row belongs to, so any other pending changes in
					// that table are saved too.
					tx.UpdateUserTable(booking.Table);

					tx.Commit();
				}
				catch (Exception e)
				{
					tx.Rollback();
					// Wraps the exception with the same message and keeps the original as the
					// inner exception; the same pattern recurs below.
					throw new Exception(e.Message, e);
				}
			}
		}


		/// <summary>
		/// Reads the operation parameter rows whose booking code is in bookingCodes, using an IN
		/// clause in a read-only transaction. The transaction is committed before the table is
		/// returned.
		/// </summary>
		public virtual BxPPSDataSet.PDCOperationParametersDataTable PDCOperationParametersGetByPDCBookings(BxDBConnectionParams session,
			List<string> bookingCodes)
		{
			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETReadOnlyTransaction(dal, session))
				{
					try
					{
						string clause = BxCoreUtility.ClauseIN(BxPPSDataSet.Me.PDCOperationParameters.PDCBookingCodeColumn,
							bookingCodes);
						BxPPSDataSet.PDCOperationParametersDataTable table = tx.QueryDataTable<BxPPSDataSet.PDCOperationParametersDataTable>(
							clause, null);
						tx.Commit();

						return table;
					}
					catch (Exception e)
					{
						tx.Rollback();
						throw new Exception(e.Message, e);
					}
				}
			}
		}

		/// <summary>
		/// Single-code form of the previous query, built with an equality clause instead of IN.
		/// </summary>
		public virtual BxPPSDataSet.PDCOperationParametersDataTable PDCOperationParametersGetByPDCBooking(BxDBConnectionParams session,
			string bookingCode)
		{
			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETReadOnlyTransaction(dal, session))
				{
					try
					{
						string clause = BxCoreUtility.ClauseEQ(BxPPSDataSet.Me.PDCOperationParameters.PDCBookingCodeColumn,
							bookingCode);
						BxPPSDataSet.PDCOperationParametersDataTable table = tx.QueryDataTable<BxPPSDataSet.PDCOperationParametersDataTable>(
							clause, null);
						tx.Commit();

						return table;
					}
					catch (Exception e)
					{
						tx.Rollback();
						throw new Exception(e.Message, e);
					}
				}
			}
		}

		/// <summary>
		/// Saves the pending row changes of the given table in one transaction; on failure nothing
		/// is saved and the exception is rethrown.
		/// </summary>
		public virtual void PDCOperationParametersCreateOrUpdate(BxDBConnectionParams session, BxPPSDataSet.PDCOperationParametersDataTable table)
		{
			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETTransaction(dal, session))
				{
					try
					{
						tx.UpdateUserTable<BxPPSDataSet.PDCOperationParametersDataTable>(table);
						tx.Commit();
					}
					catch (Exception e)
					{
						tx.Rollback();
						throw new Exception(e.Message, e);
					}
				}
			}
		}

		/// <summary>
		/// Stores the current database date (as yyyyMMdd) and time under two configuration keys.
		/// Both writes share one transaction, so either both values change or neither does.
		/// </summary>
		public virtual void PDCProcessorMarkRunningStatus(BxDBConnectionParams session)
		{
			using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
			{
				using (BxIADONETTransaction tx = StartADONETTransaction(dal, session))
				{
					try
					{
						DateTime now = tx.DBConnectionParams.GetDateTimeNow();

						SetBXConfigValue(tx, "BXPPRCDT", BxCoreUtility.DateToString(now, "yyyyMMdd"));
						SetBXConfigValue(tx, "BXPPRCTM", BxCoreUtility.SplitDateTimeIntoTimePart(now).SBOInternalFormat);

						tx.Commit();
					}
					catch (Exception e)
					{
						tx.Rollback();
						throw new Exception(e.Message, e);
					}
				}
			}
		}

	}
}
