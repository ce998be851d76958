/*
 * Marks a string property with a maximum length, which StringLengthConverter applies by cutting
 * the value before it is written.
 */
using System;

namespace jalrobex.Exports.DSFinVK.Csv.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public int Length { get; private set; }

        public MaxLengthAttribute(int length)
        {
            Length = length;
        }
    }
}
