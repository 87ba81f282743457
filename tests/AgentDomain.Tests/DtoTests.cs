/*
 * Checks how IDto.MapEntity turns a synthetic node test entity into the agent's typed test model.
 * Each case runs inside Agent.InScope, builds an entity through HawkTest and maps it to a
 * Tuple<IBaseTest, Exception> that the test deconstructs. The monitor type flags pick the model:
 * the port TCP and single-object flags give IPortTest and ISingleObjectTest, and the test type
 * decides which field receives RequestPostData. Bad input fails in one of two ways: a monitor type
 * the mapper does not handle throws, while a zero flag set comes back as the tuple's exception.
 */
using Autofac;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Common.Core.Utility;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>
/// Hawk test definitions mapped to the agent's typed test models (IDto / IEntityDataMapper), with the
/// encryption provider the services register (MicroserviceProcess's module).
/// </summary>
public class DtoTests
{
    /// <summary>
    /// Resolves the entity from the scope so that the container's registered implementation is the
    /// one being mapped, then sets its fields through ISyntheticNodeTestMutable; the cast throws if
    /// that implementation lacks the interface. GroupNumber 9 and SyntheticLocationId 12 are the
    /// same for every case, and the port test asserts both after mapping.
    /// </summary>
    private static ISyntheticNodeTest HawkTest(ILifetimeScope scope, long id, AvailableMonitorTypeFlags monitor, string url)
    {
        var test = scope.Resolve<ISyntheticNodeTest>();
        var mutable = (ISyntheticNodeTestMutable)test;
        mutable.TestId = id;
        mutable.GroupNumber = 9;
        mutable.MonitorTypeBitFlags = monitor;
        mutable.TestName = $"test {id}";
        mutable.Url = url;
        mutable.SyntheticLocationId = 12;
        return test;
    }

    [Fact]
    public void PortAndHttpTests_MapToTheirTypedModels()
    {
        Agent.InScope(scope =>
        {
            var dto = scope.Resolve<IDto>();

            // credentials come encrypted the way the Hawk side stores them (Rijndael, one key for both)
            var portTest = HawkTest(scope, 101, AvailableMonitorTypeFlags.SyntheticNodePortTcp, "tcp://127.0.0.1:22");
            // The password is encrypted with the key that encrypting the user name produced, and
            // only that key is stored, so the mapper can only decrypt both values with
            // AuthenticationPasswordKey.
            var credentials = (ISyntheticNodeTestMutable)portTest;
            var encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael, 256, false);
            credentials.AuthenticationUserNameEncrypted = encrypter.Encrypt("monitor", out byte[] key);
            credentials.AuthenticationPasswordKey = key;
            credentials.AuthenticationPassword = encrypter.EncryptWithExistingKey("s3cret", key);
            // MapEntity returns the converted test and an exception together; a null exception
            // with a non-null model is the success case.
            var (port, portError) = dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(portTest);
            Assert.Null(portError);
            Assert.IsAssignableFrom<IPortTest>(port);
            Assert.Equal("cp-transport-tcp", port.Test.Urls.Single().Scheme);
            // The mapped TestId pairs the entity's TestId, 101, with 0.
            Assert.Equal(new TestId(101, 0), port.Test.TestId);
            Assert.Equal(9, port.TestManagement.GroupNumber);
            Assert.Equal(new LocationId(12), port.TestManagement.NodeLocationId);
            // Both credentials read back as the plaintext given before encryption, which shows the
            // mapper decrypted them.
            Assert.Equal("monitor", port.Test.AuthenticationUserName);
            Assert.Equal("s3cret", port.Test.AuthenticationPassword);

            var (http, httpError) = dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(
                HawkTest(scope, 102, AvailableMonitorTypeFlags.SyntheticNodeSingleObject, "http://127.0.0.1:8080/index.html"));
            Assert.Null(httpError);
            Assert.IsAssignableFrom<ISingleObjectTest>(http);
            // A test built from an entity this way gets the Scheduled id type.
            Assert.Equal(TestIdType.Scheduled, http.Test.TestId.IdType);
            // Host and port of the given URL survive the mapping to the single-object model.
            Assert.Contains(http.Test.Urls, u => u.Host == "127.0.0.1" && u.Port == 8080);
        });
    }

    [Fact]
    public void RequestPostData_GoesToHtmlContentOrTransactionScriptByTestType()
    {
        Agent.InScope(scope =>
        {
            var dto = scope.Resolve<IDto>();
            // Both entities use the single-object flag and differ only in TestTypeId, so the test
            // type alone routes RequestPostData.
            var page = HawkTest(scope, 105, AvailableMonitorTypeFlags.SyntheticNodeSingleObject, "http://127.0.0.1/");
            ((ISyntheticNodeTestMutable)page).TestTypeId = AvailableTestType.HtmlContent;
            ((ISyntheticNodeTestMutable)page).RequestPostData = "<html></html>";
            var script = HawkTest(scope, 106, AvailableMonitorTypeFlags.SyntheticNodeSingleObject, "http://127.0.0.1/");
            ((ISyntheticNodeTestMutable)script).TestTypeId = AvailableTestType.Transactional;
            ((ISyntheticNodeTestMutable)script).RequestPostData = "open(\"http://127.0.0.1/\");";

            // The exceptions are discarded here; the assertions below dereference the models, so a
            // failed mapping surfaces as a null reference.
            var (html, _) = dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(page);
            var (tx, _) = dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(script);

            // HtmlContent receives the post data and TransactionScript stays null; the
            // Transactional test below gets the reverse.
            Assert.Equal("<html></html>", html.Test.HtmlContent);
            Assert.Null(html.Test.TransactionScript);
            Assert.Equal("open(\"http://127.0.0.1/\");", tx.Test.TransactionScript);
            Assert.Null(tx.Test.HtmlContent);
        });
    }

    [Fact]
    public void UnknownMonitorType_IsRejected()
    {
        Agent.InScope(scope =>
        {
            var dto = scope.Resolve<IDto>();
            // Nprobe is a monitor type the mapper rejects by throwing, not by returning the error
            // in the tuple.
            var test = HawkTest(scope, 103, AvailableMonitorTypeFlags.Nprobe, "http://127.0.0.1/");
            Assert.ThrowsAny<Exception>(() => dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(test));
        });
    }

    [Fact]
    public void TestWithNoMonitorFlags_YieldsItsErrorInsteadOfThrowing()
    {
        Agent.InScope(scope =>
        {
            // With no monitor flags set, MapEntity returns without throwing: it yields a null
            // model and an exception, so callers need to check the tuple as well as catch.
            var (converted, error) = scope.Resolve<IDto>().MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(
                HawkTest(scope, 104, (AvailableMonitorTypeFlags)0, "http://127.0.0.1/"));
            Assert.Null(converted);
            Assert.NotNull(error);
        });
    }
}
