/*
 * Runs the KNmTrasl client against the in-process application server host and checks each member
 * through what comes back or what the host writes to its log. One host, shared through the class
 * fixture, serves every test but the idle one. Its log and provider store build up across tests,
 * so checks search for a distinct user or provider name rather than exact contents. Most tests
 * start from Login, because the host refuses every call but ProgramLogin until a user has logged
 * in.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AppServer;
using KNmTraslBD;
using Xunit;

namespace KNmTraslBD.Tests
{
    /// <summary>The stand-in application server, started inside the test process on a free port.</summary>
    public sealed class AppServerFixture : IDisposable
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly AppServerHost Host;

        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back through Host.Port; 600 idle
        /// seconds keep sessions open for the whole run.
        /// </summary>
        public AppServerFixture() => Host = new AppServerHost(0, 600, Log);

        public void Dispose() => Host.Stop();
    }

    public class KNmTraslTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture fixture;

        public KNmTraslTests(AppServerFixture fixture) => this.fixture = fixture;

        static KNmTrasl Connect(AppServerHost host)
        {
            var server = new KNmTrasl();
            server.Set_Appserver("localhost", host.Port.ToString());
            return server;
        }

        static KNmTrasl Login(AppServerHost host, string user = "ana")
        {
            KNmTrasl server = Connect(host);
            Assert.Equal(0, server.ProgramLogin(new object[] { user, "clave" }, out _, out _));
            return server;
        }

        [Fact]
        public void ProgramLogin_AcceptsUser_RejectsEmptyUser_AndNonArrayPayload()
        {
            using KNmTrasl server = Connect(fixture.Host);
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out _, out string error));
            Assert.NotEmpty(error);
            // A payload that is not an object array is expected to raise COMException rather than
            // return a code.
            Assert.Throws<COMException>(() => server.ProgramLogin("ana", out _, out _));
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out _));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void ProviderData_IsWrittenAndReadBack()
        {
            using KNmTrasl server = Login(fixture.Host);
            object owner = "dueño";
            object delta = new object[] { "fila", 7 };
            // The host returns null here, which the client is expected to hand back as
            // DBNull.Value; the delta is kept under the provider name for every session of this
            // host.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Clientes", delta, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            object parameters = new object[] { "p" };
            // AS_GetRecords answers whatever was stored under the name and sets RecsOut to the
            // requested Count, so 5 in gives 5 out.
            Assert.Equal(delta, server.AS_GetRecords("Clientes", 5, out int recsOut, 0, "select", ref parameters, ref owner));
            Assert.Equal(5, recsOut);
            // Names come back as one string joined with semicolons; Contains tolerates names that
            // other sessions on the shared host may have added.
            Assert.Contains("Clientes", ((string)server.AS_GetProviderNames()).Split(';'));
        }

        [Fact]
        public void OtherProviderCalls_AnswerWithWhatWasSent()
        {
            using KNmTrasl server = Login(fixture.Host);
            object owner = "dueño";
            Assert.Equal(new object[] { "P", "dueño" }, server.AS_GetParams("P", ref owner));
            Assert.Equal(new object[] { "P", "fila", 2, "dueño" }, server.AS_RowRequest("P", "fila", 2, ref owner));
            Assert.Equal(new object[] { "P", "a", 1 }, server.AS_DataRequest("P", new object[] { "a", 1 }));
            object parameters = "x";
            server.AS_Execute("P", "update", ref parameters, ref owner);
            Assert.Equal(new object[] { "P", "update", "x" }, parameters);
        }

        [Fact]
        public void Generic_AnswersUserAndItems()
        {
            using KNmTrasl server = Login(fixture.Host);
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out object dataOut));
            // The answer is user, company, then the items; the company is null because this
            // session never called AsignaEmpresa, and 2 is the item count.
            Assert.Equal(new object[] { "ana", null, "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            using KNmTrasl server = Login(fixture.Host);
            // The host answers with its own clock on the same machine, so a one-minute window on
            // either side covers the round trip.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesServer()
        {
            using KNmTrasl server = Login(fixture.Host);
            server.ActualizarSalidas("PRG042");
            // ActualizarSalidas returns nothing, so the host's log line, which quotes string
            // arguments, is the only sign that the call arrived.
            Assert.Contains("ActualizarSalidas usuario=ana pStCodProg=\"PRG042\"", fixture.Log.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersProgramItems()
        {
            using KNmTrasl server = Login(fixture.Host);
            server.BuscarPathProgramaArreglo(new object[] { "PRG" }, "p", "t", "u", out object dataOut);
            Assert.Equal(new object[] { "ana", null, "PRG" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_CountsItems()
        {
            using KNmTrasl server = Login(fixture.Host);
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_ShowsInLaterAnswers()
        {
            using KNmTrasl server = Login(fixture.Host);
            server.AsignaEmpresa(new object[] { "EMP01" });
            server.Generic(new object[0], out object dataOut);
            // The company stays with this session and fills the second slot of later answers; the
            // empty item list leaves just user and company.
            Assert.Equal(new object[] { "ana", "EMP01" }, dataOut);
        }

        [Fact]
        public void EjecutarSQL_AnswersItems()
        {
            using KNmTrasl server = Login(fixture.Host);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "ana", null, "select 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProcesarAndProgreso_AnswerItems()
        {
            using KNmTrasl server = Login(fixture.Host);
            Assert.Equal(1, server.Procesar(new object[] { "lote" }, out object procesado, out _));
            Assert.Equal(new object[] { "ana", null, "lote" }, procesado);
            Assert.Equal(1, server.Progreso(new object[] { "lote" }, out object progreso, out _));
            Assert.Equal(new object[] { "ana", null, "lote" }, progreso);
        }

        [Fact]
        public void Dispose_ClosesSession()
        {
            KNmTrasl server = Login(fixture.Host, "cierre");
            // The host writes this line when the end record arrives, before echoing that record
            // back.
            server.Dispose();
            Assert.Contains("Sesión terminada: cierre", fixture.Log.ToString());
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMException()
        {
            using KNmTrasl server = Connect(fixture.Host);
            // Without a login the host's session check throws; its message travels unchanged in
            // the SOAP fault and should surface as the COMException message.
            var exception = Assert.Throws<COMException>(() => server.Generic(new object[0], out _));
            Assert.Equal("Sesión no iniciada", exception.Message);
        }

        [Fact]
        public void IdleSessionClosed_RetryingMembersReconnect_OthersReport()
        {
            // A separate host with a one-second receive timeout, so each two-second pause makes it
            // drop the session; the shared host is left untouched.
            var host = new AppServerHost(0, 1, new StringWriter());
            try
            {
                using KNmTrasl server = Login(host, "luis");
                Thread.Sleep(2000);
                // EjecutarSQL is expected to reconnect and log in again as luis, which is why the
                // answer still starts with that user.
                server.EjecutarSQL(new object[] { "select 1" }, out object dataOut, out _);
                Assert.Equal(new object[] { "luis", null, "select 1" }, dataOut);
                Thread.Sleep(2000);
                object parameters = new object[0], owner = null;
                server.AS_GetRecords("Nada", 1, out _, 0, "", ref parameters, ref owner);
                Thread.Sleep(2000);
                // Generic is expected not to reconnect and to throw with the idle-timeout message
                // at the end.
                var exception = Assert.Throws<COMException>(() => server.Generic(new object[0], out _));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", exception.Message);
                // Procesar is expected to report the drop through its outputs instead: result 0,
                // data 0 and a non-empty error.
                Assert.Equal(0, server.Procesar(new object[0], out object procesado, out string error));
                Assert.Equal(0, procesado);
                Assert.NotEmpty(error);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void DBNullPayloads_AreSentAsOneEmptyItem()
        {
            using KNmTrasl server = Login(fixture.Host, "nulos");
            object parameters = DBNull.Value, owner = null;
            server.AS_GetRecords("Vacio", 1, out _, 0, null, ref parameters, ref owner);
            // The DBNull Params is expected to arrive as a one-item array holding an empty string,
            // and the null CommandText as an empty string.
            Assert.Contains("AS_GetRecords usuario=nulos ProviderName=\"Vacio\" Count=1 Options=0 CommandText=\"\" Params=[\"\"]", fixture.Log.ToString());
            // The host echoes the one-item array back, yet the ref value is expected to read as
            // the plain empty string at the caller.
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "P", "" }, server.AS_DataRequest("P", DBNull.Value));
            // Generic counts that single empty item, giving 1, and answers user, no company, then
            // the empty string.
            Assert.Equal(1, server.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "nulos", null, "" }, dataOut);
        }
    }
}
