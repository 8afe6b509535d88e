// Stand-in for the ORM's design-time classes, written from GetPersonalizationQuery_TB in src/.
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Nolics.ORMapper.Base.Designer
{
	/// <summary>
	/// A query's design-time proxy; ActualType gives the run-time query it stands for.
	/// </summary>
	public abstract class Query : Component
	{
		public abstract Type ActualType();
	}

	/// <summary>
	/// The toolbox item that puts a query proxy on a designer's toolbox.
	/// </summary>
	[Serializable]
	public class QueryToolBoxItem : ToolboxItem
	{
	}
}
