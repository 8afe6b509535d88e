// Stand-in for the ORM's query procedure, written from GetPersonalizationQuery in src/. SQLite has
// no stored procedures, so a query runs as a SELECT on its result type's table, one equality for
// each condition, on the connection in DataConnection.DefaultProvider.
using System;
using System.Collections.Generic;

namespace Nolics.ORMapper.Base
{
	public abstract class QueryProcedure<T> where T : IOdbView
	{
		private List<T> results = new List<T>();

		public int Count
		{
			get { return results.Count; }
		}

		public T this[int index]
		{
			get { return results[index]; }
		}

		/// <summary>
		/// Hands over the values of the query's conditions, by property name.
		/// </summary>
		protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
		}

		/// <summary>
		/// Runs the query. The stand-in has no paging, so this reads every row, as LoadAll does.
		/// </summary>
		public void Load()
		{
			LoadAll();
		}

		public void LoadAll()
		{
			OdbQuerySerialization values = new OdbQuerySerialization();
			nn_SaveQueryData(values);
			List<string> columns = values.Names.ConvertAll(name => ((QueryConditionAttribute)Attribute.GetCustomAttribute(
				GetType().GetProperty(name), typeof(QueryConditionAttribute))).ConditionField);
			results = DataConnection.DefaultProvider.Load(typeof(T), columns, values.Current.ToArray(), ObDataCache.Current)
				.ConvertAll(row => (T)row);
		}
	}
}
