using System;
using System.ComponentModel;
using Nolics.ORMapper.Base.Designer;

namespace Telerik.Personalization.Data
{
	/// <summary>
	/// Represents the GetPersonalizationQuery query procedure in design time.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class GetPersonalizationQuery_TB : Query
	{
		/// <summary>
		/// Gets the type of the actual and full component represented by the proxy class. The type is defined as specified in the 'ClassName' field and the namespace declaration of the generated files.
		/// </summary>
		/// <returns>The actual run-time type of this component.</returns>
		public override Type ActualType()
		{
			// Design-time proxy: the toolbox item resolves to this run-time type, so it must
			// follow any rename of GetPersonalizationQuery.
			return typeof(GetPersonalizationQuery);
		}
	}
}
