/*
 * Gives the shape of an order: header fields, a list of Item lines and a ShippingAddress. The
 * constructor creates an empty Items list, so lines can be added at once, but leaves
 * ShippingAddress null until assigned. Nullable strings hold the uuids and references, while
 * flags, dates and status codes are value types that fall back to their defaults when absent.
 */
using System;
using System.Collections.Generic;

namespace PconSrv.Shared.Models.Cylara
{
    /// <summary>
    /// Quantity, Net and Tax are strings, so a caller must parse them before doing arithmetic.
    /// </summary>
    public class Item
    {
        public string? ProductUuid { get; set; }
        public string? ProductName { get; set; }
        public string? Quantity { get; set; }
        public string? ItemUuid { get; set; }
        public string? Net { get; set; }
        public string? Tax { get; set; }
    }


    public class Order
    {
        public Order()
        {
            Items = new List<Item>();
        }

        public List<Item> Items { get; set; }
        public String? Id { get; set; }
        public string? BuyerUserUuid { get; set; }
        public string? BuyerTeamUuid { get; set; }

        public string? CourierUuid { get; set; }

        public Boolean Authorization { get; set; }

        public string? BehalfOf { get; set; }

        /// <summary>
        /// Typed as object, so any file payload shape is kept without a fixed structure.
        /// </summary>
        public object? Files { get; set; }
        public bool AcceptEstimate { get; set; }

        public Boolean AcceptPricing { get; set; }

        /// <summary>
        /// Non-nullable, so an unset due time reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DispatchDueDateTime { get; set; }

        public DateTime CreatedAt { get; set; }

        public int OrderProcessingStatus { get; set; }

        public String? OrderRef { get; set; }

        public int OrderType { get; set; }

        public String? OrderUuid { get; set; }

        public int Priority { get; set; }

        public string? SellerTeamUuid { get; set; }

        public string? SellerUserUuid { get; set; }

        /// <summary>
        /// Not initialised by the constructor; check for null before reading its fields.
        /// </summary>
        public ShippingAddress ShippingAddress { get; set; }
    }

    /// <summary>
    /// Delivery address of an order, as given under "shippingAddress".
    /// </summary>
    public class ShippingAddress
    {
        public string? Name { get; set; }
        public string? Street { get; set; }
        public string? City { get; set; }
        public string? PostalCode { get; set; }
        public string? Country { get; set; }
    }
}
