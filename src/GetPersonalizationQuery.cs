using System.ComponentModel;
using Nolics.ORMapper.Base;

namespace Telerik.Personalization.Data
{
	/// <summary>
	/// Represents the GetPersonalizationQuery query procedure.
	/// </summary>
	[ToolboxItem(false),
	QueryProcedure("GetPersonalizationQuery", ProcedureName = "sf_GetPersonalization")]
	public class GetPersonalizationQuery : QueryProcedure<PersonalizationValue>
	{
		/// <summary>
		/// Each field feeds one equality condition of the sf_GetPersonalization procedure, so a row
		/// is returned only when all four columns match exactly.
		/// </summary>
		private string _fld__ModuleName;
		private string _fld__KeyName;
		private string _fld__UserName;
		private string _fld__Application;

		/// <summary>
		/// No-argument constructor (initializes an empty query definition).
		/// </summary>
		public GetPersonalizationQuery()
		{
		}

		/// <summary>
		/// The module name
		/// </summary>
		[StringValue(Length = 256),
		QueryCondition(QueryCondition.Equal, ConditionField = "ModuleName")]
		public virtual string ModuleName
		{
			get { return _fld__ModuleName; }
			set	{ _fld__ModuleName = value; }
		}

		/// <summary>
		/// The key name
		/// </summary>
		[StringValue(Length = 256),
		QueryCondition(QueryCondition.Equal, ConditionField = "KeyName")]
		public virtual string KeyName
		{
			get { return _fld__KeyName; }
			set	{ _fld__KeyName = value; }
		}

		/// <summary>
		/// Parameter 'UserName'
		/// </summary>
		[StringValue(Length = 250),
		QueryCondition(QueryCondition.Equal, ConditionField = "UserName")]
		public virtual string UserName
		{
			get { return _fld__UserName; }
			set	{ _fld__UserName = value; }
		}

		/// <summary>
		/// Parameter 'Application'
		/// </summary>
		[StringValue(Length = 50),
		QueryCondition(QueryCondition.Equal, ConditionField = "Application")]
		public virtual string Application
		{
			get { return _fld__Application; }
			set	{ _fld__Application = value; }
		}

		/// <summary>
		/// Plugs this instance's data to the serialization object.
		/// </summary>
		/// <param name="serInfo">The object where query information will be plugged to.</param>
		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);
			// A query tracks no edits, so the current value is passed as both the current and the
			// original value; the names must match the property names the conditions are declared
			// on.
			serInfo.SetValue("ModuleName", this, _fld__ModuleName, _fld__ModuleName, typeof(string));
			serInfo.SetValue("KeyName", this, _fld__KeyName, _fld__KeyName, typeof(string));
			serInfo.SetValue("UserName", this, _fld__UserName, _fld__UserName, typeof(string));
			serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
		}

		/// <summary>
		/// Initializes an instance of the query referenced by 'GetPersonalizationQuery' and executes it.
		/// </summary>
		/// <param name="p__ModuleName">The module name</param>
		/// <param name="p__KeyName">The key name</param>
		/// <param name="p__UserName">Parameter 'UserName'</param>
		/// <param name="p__Application">Parameter 'Application'</param>
		/// <returns>A query object with the executed query loaded on its results list.</returns>
		public static GetPersonalizationQuery GetResults(string p__ModuleName, string p__KeyName, string p__UserName, string p__Application)
		{
			GetPersonalizationQuery query = new GetPersonalizationQuery();
			query.ModuleName = p__ModuleName;
			query.KeyName = p__KeyName;
			query.UserName = p__UserName;
			query.Application = p__Application;
			// LoadAll runs the procedure, so all four parameters are set first; the query object
			// itself is returned with its results loaded.
			query.LoadAll();
			return query;
		}
	}
}
