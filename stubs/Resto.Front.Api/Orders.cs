/*
 * Stands in for the point-of-sale host's plugin API: the order shapes the plugin reads.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Orders;

public enum OrderStatus
{
	New,
	Closed,
	Deleted
}

public interface IOrder
{
	Guid Id { get; }

	OrderStatus Status { get; }

	IReadOnlyList<IOrderItem> Items { get; }

	decimal ResultSum { get; }

	decimal FullSum { get; }

	DateTime? CloseTime { get; }

	IReadOnlyList<int> FiscalChequeNumbers { get; }

	IUser Cashier { get; }

	IUser Waiter { get; }

	IReadOnlyList<IPaymentItem> Payments { get; }

	IReadOnlyList<IDiscountItem> Discounts { get; }

	IOrderType OrderType { get; }

	IReadOnlyList<Guid> CustomerIds { get; }
}

public interface IOrderItem
{
}

public interface IOrderProductItem : IOrderItem
{
	IProduct Product { get; }

	decimal Amount { get; }

	decimal ResultSum { get; }

	bool Deleted { get; }

	IOrderGuest Guest { get; }

	IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
}

public interface IOrderModifierItem
{
	Guid Id { get; }

	IProduct Product { get; }

	decimal Cost { get; }

	decimal Amount { get; }

	decimal ResultSum { get; }

	bool Deleted { get; }
}

public interface IProduct
{
	string Name { get; }

	IProductCategory Category { get; }
}

public interface IProductCategory
{
	string Name { get; }
}

public interface IOrderGuest
{
	string Name { get; }
}

public interface IUser
{
	string Name { get; }
}

public interface IPaymentItem
{
	IPaymentType Type { get; }

	decimal Sum { get; }
}

public interface IPaymentType
{
	string Name { get; }
}

public interface IDiscountItem
{
	IDiscountType DiscountType { get; }
}

public interface IDiscountType
{
	string Name { get; }
}

public interface IOrderType
{
	string Name { get; }
}

public interface ITerminalsGroup
{
	string Name { get; }
}

public interface IClient
{
	string CardNumber { get; }
}
