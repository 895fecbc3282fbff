/*
 * Checks which tip of the day is returned and what happens when the connection is closed. Each
 * test works on the shared database fixture of the "db" collection, so the tip table is rewritten
 * before the call.
 */
using Xunit;

namespace genericfunctions.Tests
{
    [Collection("db")]
    public class TipofthedayTests
    {
        private readonly DatabaseFixture moDb;
        public TipofthedayTests(DatabaseFixture toDb) { moDb = toDb; }

        [Fact]
        public void Gives_the_tip_of_the_day_among_the_active_tips()
        {
            moDb.Execute("DELETE FROM tipoftheday; INSERT INTO tipoftheday VALUES (1,'Tip one',1),(4,'Tip two',1),(6,'Retired tip',0),(9,'Tip three',1)");
            string[] laActive = { "Tip one", "Tip two", "Tip three" };
            // The expected tip is picked from the three active tips in id order by the database's
            // day of the year modulo 3. For example, day 100 gives 100 % 3 = 1, which is "Tip
            // two".
            int lnDay = System.Convert.ToInt32(moDb.Scalar("SELECT to_char(localtimestamp, 'DDD')::int"));

            string lcTip = new genfunction().getTipoftheday(moDb.Session());

            Assert.Equal(laActive[lnDay % 3], lcTip);
        }

        [Fact]
        public void A_closed_connection_gives_null_and_the_message()
        {
            var loSession = moDb.Session();
            // Closing the session's connection before the call makes the database step fail.
            loSession.gcConn.Close();

            Assert.Null(new genfunction().getTipoftheday(loSession));
            Assert.Equal("Oracle database connection failed.", loSession.gcErrormessage);
        }
    }
}
