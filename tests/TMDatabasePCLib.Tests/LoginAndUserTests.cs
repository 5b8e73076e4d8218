/*
 * xUnit tests for how DatabasePCUtils handles the timemaster login and the timemaster user of the
 * TmwIPTerm database. They cover creating both, granting db_owner, restoring a missing login for
 * an existing user, running a caller's setup script and checking what the signed-in account can
 * see. Each test calls Server.NewTmwIPTerm and then breaks the state with raw SQL through Admin
 * before calling the method under test. The bool results report whether a step took effect: a
 * create returns false when its object already exists or what it depends on is missing.
 */
using System.Data.SqlClient;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class LoginAndUserTests
    {
        /// <summary>
        /// The script is in batches separated by GO: it switches to TmwIPTerm, creates the user for
        /// the login with default schema TimeMaster, and adds it to db_owner.
        /// </summary>
        private const string UserScript = "USE TmwIPTerm\nGO\nCREATE USER timemaster FOR LOGIN timemaster WITH DEFAULT_SCHEMA = TimeMaster\nGO\n" +
            "EXEC sp_addrolemember 'db_owner', 'timemaster'\nGO";

        private static void Admin(string sql)
        {
            // DROP LOGIN fails while the login has open sessions, and pooled connections keep such
            // sessions alive, so the pools are cleared first.
            SqlConnection.ClearAllPools();
            Server.Scalar(sql, "TmwIPTerm");
        }

        [Fact]
        public void LoginAndUserAreSetUpStepByStep()
        {
            Server.NewTmwIPTerm();
            Admin("DROP USER timemaster");
            Admin("DROP LOGIN timemaster");
            // With both the user and the login dropped, updating the login fails, and so does
            // creating the user, which needs the login.
            Assert.False(DatabasePCUtils.UpdateDBLoginTimemaster());
            Assert.False(DatabasePCUtils.CreateDBUserTimemaster());

            // The order matters: login first, then its update, then the user; the user has no
            // db_owner until AddDatabaseRoleForTimeMaster.
            Assert.True(DatabasePCUtils.CreateDBLoginTimemaster());
            Assert.True(DatabasePCUtils.UpdateDBLoginTimemaster());
            Assert.True(DatabasePCUtils.CreateDBUserTimemaster());
            Assert.False(DatabasePCUtils.LoginTimemasterHasDbOwnerRule());
            Assert.False(DatabasePCUtils.TimeMasterHasDBOwnerRigth());
            Assert.True(DatabasePCUtils.AddDatabaseRoleForTimeMaster());

            Assert.True(DatabasePCUtils.LoginTimemasterHasDbOwnerRule());
            Assert.True(DatabasePCUtils.TimeMasterHasDBOwnerRigth());
            // each exists already
            Assert.False(DatabasePCUtils.CreateDBLoginTimemaster());
            Assert.False(DatabasePCUtils.CreateDBUserTimemaster());
        }

        [Fact]
        public void AutofixRecreatesAMissingLogin()
        {
            Server.NewTmwIPTerm();
            Admin("DROP LOGIN timemaster");
            string message;
            // The user is still there while its login is gone, so the check returns false.
            Assert.False(DatabasePCUtils.DatabaseLoginTimemasterExistsOrCanNotBeDetermined(out message));

            // AutofixDBUser restores the login for the remaining user, and the user keeps
            // db_owner.
            Assert.True(DatabasePCUtils.AutofixDBUser());

            Assert.True(DatabasePCUtils.DatabaseLoginTimemasterExistsOrCanNotBeDetermined(out message));
            Assert.True(DatabasePCUtils.TimeMasterHasDBOwnerRigth());
            // no user to fix
            Admin("DROP USER timemaster");
            Assert.False(DatabasePCUtils.AutofixDBUser());
        }

        [Fact]
        public void UserAndMembershipComeFromTheCallersScript()
        {
            Server.NewTmwIPTerm();
            Admin("DROP USER timemaster");
            string message;

            // On success message stays null; the second run fails and fills it.
            Assert.True(DatabasePCUtils.CreateDBUserAndAddDatabaseMembership(UserScript, out message));

            Assert.Null(message);
            Assert.True(DatabasePCUtils.LoginTimemasterHasDbOwnerRule());
            // the user exists now
            Assert.False(DatabasePCUtils.CreateDBUserAndAddDatabaseMembership(UserScript, out message));
            Assert.NotNull(message);

            Server.DropTmwIPTerm();
            // Without the database the script still reports success, and no TmwIPTerm database
            // comes into being.
            Assert.True(DatabasePCUtils.CreateDBUserAndAddDatabaseMembership(UserScript, out message));
            Assert.False(DatabasePCUtils.CheckDatabaseExists("TmwIPTerm"));
        }

        [Fact]
        public void ChecksSeeTheServersState()
        {
            Server.NewTmwIPTerm();
            string message;

            Assert.True(DatabasePCUtils.CanLoggedInUserSeeAllDatabaseLogins());
            Assert.True(DatabasePCUtils.CanLoggedInUserSeeAllDatabaseUsersOfPlus6DB());
            Assert.Contains("timemaster", DatabasePCUtils.GetAllDatabaseUsersOfPlus6DBKnownByLoggedInUser());
            Assert.Contains("timemaster", DatabasePCUtils.GetLoginsWithDBOwnerRuleForDatabaseTmwIPTerm());
            Assert.True(DatabasePCUtils.DatabaseUserTimemasterExistsOrCanNotBeDetermined());

            // After DeleteDatabase the user list and the db_owner list are empty, and the users of
            // the database can no longer be seen.
            Assert.True(DatabasePCUtils.DeleteDatabase(out message));

            Assert.Empty(DatabasePCUtils.GetAllDatabaseUsersOfPlus6DBKnownByLoggedInUser());
            Assert.Empty(DatabasePCUtils.GetLoginsWithDBOwnerRuleForDatabaseTmwIPTerm());
            Assert.False(DatabasePCUtils.CanLoggedInUserSeeAllDatabaseUsersOfPlus6DB());
            // without the database the user can't be determined
            Assert.True(DatabasePCUtils.DatabaseUserTimemasterExistsOrCanNotBeDetermined());
        }

        [Fact]
        public void LoginThatMayNotLogInHasWrongCredentials()
        {
            Server.NewTmwIPTerm();
            // A disabled login cannot sign in, which the check reports as a timemaster login with
            // wrong credentials.
            Admin("ALTER LOGIN timemaster DISABLE");
            string message;

            Assert.True(DatabasePCUtils.CheckIsTimemasterLoginWithWrongCredentialsExisting(out message));

            // such a login is left alone by DeleteDatabase
            Assert.True(DatabasePCUtils.DeleteDatabase(out message));
            Assert.False(DatabasePCUtils.CheckDatabaseExists("TmwIPTerm"));
            // The login outlives the deleted database.
            Assert.Contains("timemaster", DatabasePCUtils.GetAllDatabaseLoginsKnownByLoggedInUser(out message));
            Server.DropTmwIPTerm();
            // After DropTmwIPTerm the check returns false.
            Assert.False(DatabasePCUtils.CheckIsTimemasterLoginWithWrongCredentialsExisting(out message));
        }
    }
}
