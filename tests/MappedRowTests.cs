/*
 * Checks that Variable and PersonalizationValue rows are written through Transaction. A commit
 * inserts, updates or deletes the row. Disposing without a commit gives the objects their
 * committed values back. Commit refuses objects with missing or overlong fields. Each test calls
 * Start first, so the provider has created the tables before any row is written.
 */
using System.Collections.Generic;

using Nolics.ORMapper.Base;
using Telerik.Personalization.Data;
using Xunit;

namespace Tests
{
	public class MappedRowTests : DatabaseTest
	{
		/// <summary>
		/// Creates and commits the "color" variable with the given value. If Commit throws, the
		/// using block still disposes the transaction, which hands the variable its committed
		/// values back.
		/// </summary>
		private static Variable Color(string value)
		{
			Variable variable = new Variable();
			variable.Application = "Tests";
			variable.Name = "color";
			using (Transaction transaction = new Transaction())
			{
				transaction.Create(variable, DataConnection.DefaultProvider);
				variable.Value = value;
				transaction.Commit();
			}
			return variable;
		}

		[Fact]
		public void Variable_IsCreatedUpdatedAndDeletedThroughTransactions()
		{
			Start();
			Color("red");

			Variable loaded = LoadVariable("color");
			List<string> changed = new List<string>();
			// The assertion below expects exactly one event, for Value. Joining and committing
			// must raise none.
			loaded.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
			using (Transaction transaction = new Transaction())
			{
				transaction.Join(loaded);
				loaded.Value = "blue";
				transaction.Commit();
			}
			Assert.Equal(new[] { "Value" }, changed);
			Assert.Equal("blue", LoadVariable("color").Value);

			// The row is not removed yet. It goes when a transaction that the object joins
			// commits, because Write picks the DELETE by the object's state.
			loaded.Delete();
			using (Transaction transaction = new Transaction())
			{
				transaction.Join(loaded);
				transaction.Commit();
			}
			Assert.Null(LoadVariable("color"));
		}

		[Fact]
		public void Transaction_DisposedWithoutCommit_UndoesTheFieldsAndStoresNothing()
		{
			Start();
			Variable created = new Variable();
			created.Application = "Tests";
			created.Name = "color";
			using (Transaction transaction = new Transaction())
			{
				transaction.Create(created, DataConnection.DefaultProvider);
				created.Value = "red";
			}
			// A created object has no committed values, so Dispose leaves Value null.
			Assert.Null(created.Value);
			Assert.Null(LoadVariable("color"));

			Color("red");
			Variable loaded = LoadVariable("color");
			using (Transaction transaction = new Transaction())
			{
				transaction.Join(loaded);
				loaded.Value = "blue";
			}
			Assert.Equal("red", loaded.Value);
			Assert.Equal("red", LoadVariable("color").Value);
		}

		[Fact]
		public void Commit_ChecksLengthsAndMandatoryFields()
		{
			Start();
			PersonalizationValue row = new PersonalizationValue();
			using (Transaction transaction = new Transaction())
			{
				transaction.Create(row, DataConnection.DefaultProvider);
				row.UserName = "alice";
				row.KeyName = "size";
				row.ModuleName = "page";
				// Application is unset. The check runs in BeginCommit, before any connection is
				// opened, so nothing is written and the transaction still holds the row for
				// another try.
				Assert.Throws<MandatoryException>(() => transaction.Commit());

				row.Application = new string('a', 51);
				Assert.Throws<LengthException>(() => transaction.Commit());

				row.Application = "Tests";
				transaction.Commit();
			}
			Assert.Equal(1, Rows("size", "page"));

			// A Value of 257 characters is refused at commit.
			Assert.Throws<LengthException>(() => Color(new string('v', 257)));
		}

		[Fact]
		public void GetPersonalizationQueryToolboxItem_StandsForTheQuery()
		{
			// The toolbox item must report the query type as the one it stands for.
			Assert.Equal(typeof(GetPersonalizationQuery), new GetPersonalizationQuery_TB().ActualType());
		}
	}
}
