using System;

namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// Helper for converting quantities between units of measure.
	/// </summary>
	public class ItemUnitOfMeasureManagement
	{
		/// <summary>
		/// Convert UOM.
		/// </summary>
		/// <returns>The unit of measure.</returns>
		/// <param name="quantity">Quantity.</param>
		/// <param name="fromUOM">From UOM.</param>
		/// <param name="toUOM">To UOM.</param>
		public static decimal ConvertUnitOfMeasure(decimal quantity, ItemUnitOfMeasure fromUOM, ItemUnitOfMeasure toUOM)
		{
			// Unit codes that match regardless of case return the quantity untouched, so no
			// rounding from the division below can creep in.
			if (fromUOM.UnitOfMeasure.Equals(toUOM.UnitOfMeasure, StringComparison.CurrentCultureIgnoreCase)) return quantity;

			// Goes through the base unit: 2 boxes of 12 into packs of 6 gives 12 * 2 / 6 = 4. A
			// zero QuantityPerBaseUnitOfMeasure on the target throws DivideByZeroException.
			var result = fromUOM.QuantityPerBaseUnitOfMeasure * quantity / toUOM.QuantityPerBaseUnitOfMeasure;
			return result;
		}

	}
}
