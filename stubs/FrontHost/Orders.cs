/*
 * Stands in for the point-of-sale host's orders: plain classes that ORDERS.xml is read into and
 * that implement the plugin API's interfaces. A user, guest, type, category or terminals group is
 * given by its name alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Resto.Front.Api.Data.Orders;

namespace FrontHost;

public class Order : IOrder
{
	[XmlAttribute]
	public Guid Id { get; set; }

	[XmlAttribute]
	public OrderStatus Status { get; set; }

	[XmlAttribute]
	public decimal ResultSum { get; set; }

	[XmlAttribute]
	public decimal FullSum { get; set; }

	public DateTime? CloseTime { get; set; }

	[XmlAttribute]
	public string Cashier, Waiter, OrderType;

	[XmlElement("FiscalChequeNumber")]
	public List<int> FiscalChequeNumbers = new List<int>();

	[XmlElement("Item")]
	public List<Item> Items = new List<Item>();

	[XmlElement("Payment")]
	public List<Payment> Payments = new List<Payment>();

	[XmlElement("Discount")]
	public List<string> Discounts = new List<string>();

	[XmlElement("Customer")]
	public List<Guid> CustomerIds = new List<Guid>();

	IReadOnlyList<IOrderItem> IOrder.Items => Items;

	IReadOnlyList<int> IOrder.FiscalChequeNumbers => FiscalChequeNumbers;

	IUser IOrder.Cashier => Named.Of(Cashier);

	IUser IOrder.Waiter => Named.Of(Waiter);

	IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;

	IReadOnlyList<IDiscountItem> IOrder.Discounts => Discounts.Select(name => new Discount { DiscountType = Named.Of(name) }).ToList();

	IOrderType IOrder.OrderType => Named.Of(OrderType);

	IReadOnlyList<Guid> IOrder.CustomerIds => CustomerIds;
}

/// <summary>
/// What an item and a modifier both have.
/// </summary>
public abstract class Line
{
	[XmlAttribute]
	public string Product;

	[XmlAttribute]
	public decimal Amount { get; set; }

	[XmlAttribute]
	public decimal ResultSum { get; set; }

	[XmlAttribute]
	public bool Deleted { get; set; }
}

public class Item : Line, IOrderProductItem
{
	[XmlAttribute]
	public string Category, Guest;

	[XmlElement("Modifier")]
	public List<Modifier> Modifiers = new List<Modifier>();

	IProduct IOrderProductItem.Product => Named.Of(Product, Category);

	IOrderGuest IOrderProductItem.Guest => Named.Of(Guest);

	IReadOnlyList<IOrderModifierItem> IOrderProductItem.AssignedModifiers => Modifiers;
}

public class Modifier : Line, IOrderModifierItem
{
	[XmlAttribute]
	public Guid Id { get; set; }

	[XmlAttribute]
	public decimal Cost { get; set; }

	IProduct IOrderModifierItem.Product => Named.Of(Product);
}

public class Payment : IPaymentItem
{
	[XmlAttribute]
	public string Type;

	[XmlAttribute]
	public decimal Sum { get; set; }

	IPaymentType IPaymentItem.Type => Named.Of(Type);
}

public class Discount : IDiscountItem
{
	public IDiscountType DiscountType { get; set; }
}

public class Client : IClient
{
	[XmlAttribute]
	public Guid Id;

	[XmlAttribute]
	public string CardNumber { get; set; }
}

public class Named : IUser, IOrderGuest, IOrderType, IPaymentType, IDiscountType, IProductCategory, ITerminalsGroup, IProduct
{
	public string Name { get; private set; }

	public IProductCategory Category { get; private set; }

	/// <summary>
	/// Null where no name is given, as the host gives no object for what an order lacks.
	/// </summary>
	public static Named Of(string name, string category = null) => name == null ? null : new Named { Name = name, Category = Of(category) };
}
