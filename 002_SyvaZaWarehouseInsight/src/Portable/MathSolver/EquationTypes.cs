/*
 * Enums for the math solver. OperatorType values are separate bits, so several operators can
 * combine in one mask.
 */
using System;

namespace SyvaZa.WarehouseInsight.Portable.MathSolver
{
    [Flags]
    internal enum OperatorType
    {
        None = 0,
        Addition = 1,
        Subtraction = 2,
        Multiplication = 4,
        Division = 8,
        Exponent = 16
    }

    internal enum PieceType
    {
        Value,
        Operator
    }

    internal enum BracketType
    {
        Open,
        Close
    }
}
