// Stand-in for the outside types that the module's files name only in using aliases: the common
// driver's legacy data manager with its submodule data and key types, and the framework's error
// codes. Nothing is taken from them, so they are empty.
namespace Agilent.CalTest.M9430xCommonDriver.Legacy
{
    public interface IDataManagerBase<TData, TKey> { }
    public class DataManagerBase<TData, TKey> : IDataManagerBase<TData, TKey> { }
}

namespace Agilent.CalTest.ModuleCommon
{
    public class M9430xSubmoduleDataType { }
    public class M9430xSubmoduleKeyType { }
}

namespace Agilent.TMFramework.Interfaces
{
    public class ErrorCodes { }
}
