/*
 * Drives NolicsProvider through its public methods. It covers startup and the version check that
 * decides whether the tables are rebuilt, and saving and reading module, global and current-user
 * values. It also covers the choice between binary and XML storage, the refusal of unknown or
 * empty users and empty keys, all-or-nothing batch saves, and the exact-match query. The small
 * types at the top decide which serializer can take a value. Stored rows are inspected with
 * GetPersonalizationQuery, LoadVariable or raw SQL through Host.Sql.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Web;

using Example;
using Nolics.ORMapper.Base;
using Telerik.Personalization.Data;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Marked Serializable, so its row gets a binary form.
	/// </summary>
	[Serializable]
	public class Both
	{
		public string Text;
	}

	/// <summary>
	/// Not Serializable, but it has a public field and the default constructor XmlSerializer needs,
	/// so it is stored only as XML.
	/// </summary>
	public class XmlOnly
	{
		public string Text;
	}

	/// <summary>
	/// Saved with XmlOnly as the type argument, it is refused with SerializationException.
	/// </summary>
	public class DerivedXmlOnly : XmlOnly
	{
	}

	/// <summary>
	/// Neither serializer takes it: it is not Serializable and has no parameterless constructor.
	/// </summary>
	public class Neither
	{
		public Neither(int value)
		{
		}
	}

	/// <summary>
	/// Signed in, but not authenticated.
	/// </summary>
	public class AnonymousIdentity : IIdentity
	{
		/// <summary>
		/// The name matches the member "alice", but IsAuthenticated is false, so the current-user
		/// overloads must treat this user as nobody.
		/// </summary>
		public string AuthenticationType { get { return ""; } }

		public bool IsAuthenticated { get { return false; } }

		public string Name { get { return "alice"; } }
	}

	public class ProviderTests : DatabaseTest
	{
		/// <summary>
		/// Initialize stores this version under the variable "assemblyVersion"; the upgrade tests
		/// compare against it.
		/// </summary>
		private static readonly string CurrentVersion = typeof(NolicsProvider).Assembly.GetName().Version.ToString();

		/// <summary>
		/// Overwrites the stored version so the next Start sees an older or unreadable one. The
		/// variable must already exist, so Start has to run first.
		/// </summary>
		private static void SetStoredVersion(string version)
		{
			Variable variable = LoadVariable("assemblyVersion");
			using (Transaction transaction = new Transaction())
			{
				transaction.Join(variable);
				variable.Value = version;
				transaction.Commit();
			}
		}

		[Fact]
		public void Initialize_OnAFreshDatabase_CreatesTheTablesAndStoresTheVersion()
		{
			// An empty name makes the provider take "NolicsPersonalizationProvider".
			NolicsProvider provider = Start("");

			Assert.Equal("NolicsPersonalizationProvider", provider.Name);
			Assert.Equal(CurrentVersion, LoadVariable("assemblyVersion").Value);
			Assert.Equal(0, Rows("size", "page"));
		}

		[Fact]
		public void Initialize_UpgradesOnlyWhenTheStoredVersionIsOlderOrUnreadable()
		{
			Start();
			// The stored version still equals the current one, so the next Start must not rebuild
			// the table, and reading rows then fails.
			Host.Sql("DROP TABLE sf_Personalization");

			NolicsProvider same = Start();
			Assert.Equal("NolicsPersonalizationProvider", same.Description);
			Assert.ThrowsAny<Exception>(() => Rows("size", "page"));

			// "0.9" is older than the current version, so Start rebuilds the table and stores the
			// current version.
			SetStoredVersion("0.9");
			Start();
			Assert.Equal(0, Rows("size", "page"));
			Assert.Equal(CurrentVersion, LoadVariable("assemblyVersion").Value);

			// A version that cannot be parsed is upgraded as well.
			SetStoredVersion("not a version");
			Host.Sql("DROP TABLE sf_Personalization");
			Start();
			Assert.Equal(0, Rows("size", "page"));
		}

		[Fact]
		public void SaveModuleValue_InsertsThenUpdatesTheMembersValue()
		{
			NolicsProvider provider = Start();

			provider.SaveModuleValue("alice", "size", "page", 10);
			// The second save updates the one row instead of adding another, as the row count
			// below checks.
			provider.SaveModuleValue("alice", "size", "page", 12);

			Assert.Equal(12, provider.GetModuleValue<int>("alice", "size", "page"));
			// "width" was never saved, so the given default 7 comes back.
			Assert.Equal(7, provider.GetModuleValue("alice", "width", "page", 7));
			Assert.Equal(1, Rows("size", "page"));

			provider.SaveModuleValue("alice", "title", "page", "home");
			// Saving null keeps a row whose value is null, so the read returns null rather than
			// the default "none".
			provider.SaveModuleValue<string>("alice", "title", "page", null);
			Assert.Null(provider.GetModuleValue("alice", "title", "page", "none"));
		}

		[Fact]
		public void SaveModuleValue_StoresSerializableValuesInBinaryAndOthersOnlyAsXml()
		{
			NolicsProvider provider = Start();

			provider.SaveModuleValue("alice", "both", "page", new Both { Text = "binary" });
			provider.SaveModuleValue("alice", "xml", "page", new XmlOnly { Text = "xml" });

			Assert.Equal("binary", provider.GetModuleValue<Both>("alice", "both", "page").Text);
			Assert.Equal("xml", provider.GetModuleValue<XmlOnly>("alice", "xml", "page").Text);
			Assert.NotEmpty(GetPersonalizationQuery.GetResults("page", "both", "alice", "Tests")[0].BinaryValue);
			PersonalizationValue xmlRow = GetPersonalizationQuery.GetResults("page", "xml", "alice", "Tests")[0];
			Assert.Null(xmlRow.BinaryValue);
			Assert.Contains("<Text>xml</Text>", xmlRow.XmlValue);

			// XmlSerializer takes no dictionary; the binary form alone holds it.
			provider.SaveModuleValue("alice", "map", "page", new Dictionary<string, int> { { "a", 1 } });
			// The value comes back from the binary form.
			Assert.Equal(1, provider.GetModuleValue<Dictionary<string, int>>("alice", "map", "page")["a"]);
		}

		[Fact]
		public void ModuleValues_OfAnUnknownOrEmptyUserOrAnEmptyKey_AreNeitherSavedNorRead()
		{
			NolicsProvider provider = Start();

			// Only alice is signed up, so "bob" is unknown. The empty user name and the empty key
			// are refused too, and the count stays 0.
			provider.SaveModuleValue("bob", "size", "page", 1);
			provider.SaveModuleValue("", "size", "page", 1);
			provider.SaveModuleValue("alice", "", "page", 1);
			Assert.Equal(0L, Host.Sql("SELECT count(*) FROM sf_Personalization"));

			// A row stored for a name that is no member is not read.
			PersonalizationValue row = new PersonalizationValue();
			using (Transaction transaction = new Transaction())
			{
				transaction.Create(row, DataConnection.DefaultProvider);
				row.Application = "Tests";
				row.UserName = "bob";
				row.KeyName = "size";
				row.ModuleName = "page";
				row.XmlValue = "<int>1</int>";
				transaction.Commit();
			}
			// Reads for the unknown member and for the empty key give the default 5, even though a
			// matching row for bob exists.
			Assert.Equal(5, provider.GetModuleValue("bob", "size", "page", 5));
			Assert.Equal(5, provider.GetModuleValue("alice", "", "page", 5));
		}

		[Fact]
		public void SaveModuleValue_FailsOnAValueNoSerializerTakesAndOnAnOverlongKey()
		{
			NolicsProvider provider = Start();

			// Each failing save leaves no row behind, as the count below confirms.
			Assert.Throws<SerializationException>(() => provider.SaveModuleValue("alice", "size", "page", new Neither(1)));
			Assert.Throws<SerializationException>(() => provider.SaveModuleValue<XmlOnly>("alice", "size", "page", new DerivedXmlOnly()));
			Assert.Throws<LengthException>(() => provider.SaveModuleValue("alice", new string('k', 257), "page", 1));
			Assert.Equal(0L, Host.Sql("SELECT count(*) FROM sf_Personalization"));
		}

		[Fact]
		public void SaveModuleValues_SavesThePairsThatGetModuleValuesReads()
		{
			NolicsProvider provider = Start();

			provider.SaveModuleValues("alice", "page", new Dictionary<string, int> { { "width", 3 }, { "height", 4 } });

			// "depth" is missing and falls back to default(int), 0. An unknown or empty user
			// yields an empty dictionary.
			IDictionary<string, int> values = provider.GetModuleValues<int>("alice", "page", new[] { "width", "height", "depth" });
			Assert.Equal(new[] { 3, 4, 0 }, new[] { values["width"], values["height"], values["depth"] });
			Assert.Empty(provider.GetModuleValues<int>("bob", "page", new[] { "width" }));
			Assert.Empty(provider.GetModuleValues<int>("", "page", new[] { "width" }));
		}

		[Fact]
		public void SaveModuleValues_SavesNoPairWhenOneFails()
		{
			NolicsProvider provider = Start();

			// The 257-character key fails the whole batch, so "width" is not stored either.
			Assert.Throws<LengthException>(() => provider.SaveModuleValues("alice", "page",
				new Dictionary<string, int> { { "width", 3 }, { new string('k', 257), 4 } }));

			Assert.Equal(0, Rows("width", "page"));
		}

		[Fact]
		public void GlobalValues_AreStoredUnderModuleGlobal()
		{
			NolicsProvider provider = Start();

			provider.SaveGlobalValue("alice", "width", 3);
			provider.SaveGlobalValues("alice", new Dictionary<string, int> { { "height", 4 } });
			// After signing in, the overloads without a user name act for alice.
			Host.SignIn("alice");
			provider.SaveGlobalValue("depth", 5);
			provider.SaveGlobalValues(new Dictionary<string, int> { { "weight", 6 } });

			// The global overloads store under module "global". The assertion relies on Values
			// coming back in the order the keys were asked for.
			Assert.Equal(new[] { 3, 4, 5, 6 }, provider.GetModuleValues<int>("alice", "global", new[] { "width", "height", "depth", "weight" }).Values);
			Assert.Equal(3, provider.GetGlobalValue<int>("alice", "width"));
			Assert.Equal(4, provider.GetGlobalValue("alice", "height", 0));
			Assert.Equal(5, provider.GetGlobalValue<int>("depth"));
			Assert.Equal(6, provider.GetGlobalValue("weight", 0));
			Assert.Equal(new[] { 3, 4 }, provider.GetGlobalValues<int>("alice", new[] { "width", "height" }).Values);
			Assert.Equal(new[] { 5, 6 }, provider.GetGlobalValues<int>(new[] { "depth", "weight" }).Values);
		}

		[Fact]
		public void CurrentUserOverloads_ActForTheSignedInMember()
		{
			NolicsProvider provider = Start();
			Host.SignIn("alice");

			provider.SaveModuleValue("size", "page", 8);
			provider.SaveModuleValues("page", new Dictionary<string, int> { { "width", 2 } });

			Assert.Equal(8, provider.GetModuleValue<int>("alice", "size", "page"));
			Assert.Equal(8, provider.GetModuleValue<int>("size", "page"));
			Assert.Equal(8, provider.GetModuleValue("size", "page", 0));
			Assert.Equal(2, provider.GetModuleValues<int>("page", new[] { "width" })["width"]);
		}

		[Fact]
		public void CurrentUserOverloads_WithoutAContextOrAnAuthenticatedUser_NeitherSaveNorRead()
		{
			NolicsProvider provider = Start();
			provider.SaveModuleValue("alice", "size", "page", 8);

			// No HttpContext is set, so this save is dropped and the read returns the default 1.
			provider.SaveModuleValue("size", "page", 9);
			Assert.Equal(1, provider.GetModuleValue("size", "page", 1));

			Host.SignIn("alice");
			// An unauthenticated user is treated like no user, even though the name matches.
			HttpContext.Current.User = new GenericPrincipal(new AnonymousIdentity(), new string[0]);
			provider.SaveModuleValue("size", "page", 9);
			Assert.Equal(1, provider.GetModuleValue("size", "page", 1));

			// alice's explicitly saved 8 was not overwritten by either attempt.
			Assert.Equal(8, provider.GetModuleValue<int>("alice", "size", "page"));
		}

		[Fact]
		public void GetResults_ReturnsTheRowsThatMatchAllFourExactly()
		{
			NolicsProvider provider = Start();
			// The three rows each differ from the query in one field, so only the first must
			// match.
			provider.SaveModuleValue("alice", "size", "page", 1);
			provider.SaveModuleValue("alice", "size", "menu", 2);
			provider.SaveModuleValue("alice", "width", "page", 3);

			GetPersonalizationQuery query = GetPersonalizationQuery.GetResults("page", "size", "alice", "Tests");

			Assert.Equal(1, query.Count);
			PersonalizationValue row = query[0];
			Assert.Equal(new[] { "Tests", "alice", "size", "page" }, new[] { row.Application, row.UserName, row.KeyName, row.ModuleName });
			// Application is a condition too: "Other" finds nothing.
			Assert.Equal(0, GetPersonalizationQuery.GetResults("page", "size", "alice", "Other").Count);
		}
	}
}
