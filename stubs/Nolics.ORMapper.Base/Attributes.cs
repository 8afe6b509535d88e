// Stand-in for the ORM's mapping attributes, written from what the mapped classes and the query
// in src/ declare. Mapping reads them to build the tables and the SQL.
using System;

namespace Nolics.ORMapper.Base
{
	/// <summary>
	/// Marks a class whose rows are stored in the database. DataConnection.Initialize registers
	/// each such class so that Upgrade creates its table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DataSourceAttribute : Attribute
	{
	}

	/// <summary>
	/// Names the table that a mapped class is stored in.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class NObjectAttribute : Attribute
	{
		public string TableName { get; set; }

		public string ClassName { get; set; }
	}

	/// <summary>
	/// Marks a property that is stored in a column of the same name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class ValueAttribute : Attribute
	{
		/// <summary>
		/// The column's type in the table that Upgrade creates.
		/// </summary>
		internal abstract string SqlType { get; }
	}

	/// <summary>
	/// A string column; without a Length it is a text column of any length.
	/// </summary>
	public class StringValueAttribute : ValueAttribute
	{
		public int Length { get; set; }

		public bool Mandatory { get; set; }

		internal override string SqlType
		{
			get { return Length > 0 ? "varchar(" + Length + ")" : "text"; }
		}
	}

	/// <summary>
	/// An integer column.
	/// </summary>
	public class IntegerValueAttribute : ValueAttribute
	{
		public bool AutoGenID { get; set; }

		internal override string SqlType
		{
			get { return "integer"; }
		}

		/// <summary>
		/// Converts a column value to int; a database NULL reads as 0, the "not assigned" value.
		/// </summary>
		public static int ValueFromDS(object value)
		{
			return value == null ? 0 : Convert.ToInt32(value);
		}

		public static object ValueToDS(int value)
		{
			return value;
		}
	}

	/// <summary>
	/// A byte array column.
	/// </summary>
	public class BinaryValueAttribute : ValueAttribute
	{
		internal override string SqlType
		{
			get { return "blob"; }
		}
	}

	/// <summary>
	/// Puts the column into the named, non-unique index at position Order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class IndexAttribute : Attribute
	{
		public IndexAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public int Order { get; set; }
	}

	public enum NControlPropertyTypes
	{
		PrimaryKey
	}

	/// <summary>
	/// Makes the column part of the primary key at position Ordinal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class NControlPropertyAttribute : Attribute
	{
		public NControlPropertyAttribute(NControlPropertyTypes type)
		{
			Type = type;
		}

		public NControlPropertyTypes Type { get; private set; }

		public int Ordinal { get; set; }
	}

	/// <summary>
	/// Names a query procedure. SQLite has no stored procedures, so QueryProcedure runs the
	/// query as a SELECT on its result type's table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class QueryProcedureAttribute : Attribute
	{
		public QueryProcedureAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public string ProcedureName { get; set; }
	}

	public enum QueryCondition
	{
		Equal
	}

	/// <summary>
	/// Makes a query property a condition on the result column ConditionField.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class QueryConditionAttribute : Attribute
	{
		public QueryConditionAttribute(QueryCondition condition)
		{
			Condition = condition;
		}

		public QueryCondition Condition { get; private set; }

		public string ConditionField { get; set; }
	}
}
