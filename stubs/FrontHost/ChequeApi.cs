/*
 * Stands in for the loyalty client's COM server: the class behind the ProgID that ComEvents
 * creates, with just the members it calls. The cheque keeps each call with its arguments, numbers
 * in invariant culture; PurchaseClose and RefundClose add the whole cheque to the journal. ComEvents makes a new
 * instance for each cheque, so the journal is static.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace FrontHost;

[ProgId("Mirilor.ChequeApi")]
public class ChequeApi
{
	public static readonly List<List<string>> Journal = new List<List<string>>();

	private readonly List<string> _cheque = new List<string>();

	private void Add(string call, params object[] args)
	{
		_cheque.Add(call + "(" + string.Join(", ", args.Select(arg => Convert.ToString(arg, CultureInfo.InvariantCulture))) + ")");
	}

	public void PurchaseOpen(double amount, string cashier) => Add(nameof(PurchaseOpen), amount, cashier);

	public void PurchaseAddAttr(string name, string value) => Add(nameof(PurchaseAddAttr), name, value);

	public void PurchaseAddItem(string name, double count, double sum, string category, string seller) => Add(nameof(PurchaseAddItem), name, count, sum, category, seller);

	public void PurchaseClose(string orderId)
	{
		Add(nameof(PurchaseClose), orderId);
		Journal.Add(_cheque);
	}

	public void RefundOpen(double amount, string orderId) => Add(nameof(RefundOpen), amount, orderId);

	public void SetCashier(string name) => Add(nameof(SetCashier), name);

	public void RefundAddItem(string name, double count, double sum, string category) => Add(nameof(RefundAddItem), name, count, sum, category);

	public void RefundClose()
	{
		Add(nameof(RefundClose));
		Journal.Add(_cheque);
	}
}
