using Hawk.Synthetic.Agent.Foundation.Tasks.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Linux;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Interprocess;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Interprocess.Linux;

/// <summary>
/// Represents a mutex-protected and interprocess-shared variable, whose contents are stored in shared memory.
/// The specified <typeparamref name="T"/> type parameter must be blittable, for all the intents and purposes
/// of this class implementation. This is subject to certain limitations from the marshaling logic in the framework.
/// </summary>
/// <typeparam name="T">Shared variable type. Must be a blittable type.</typeparam>
internal class LinuxSharedVariable<T> : ISharedVariable<T>
    where T : struct
{
    protected const int InvalidFileDescriptor = -1;
    protected const string SharedMemNamePrefix = "/cpsm-";
    protected const string SharedMutexPrefix = @"Global\cpmtx-";
    private const int POSIX_ERROR_EEXIST = 17;

    /// <summary>
    /// Computed once per closed generic type; the constructor throws NotSupportedException for
    /// every instance when this is false.
    /// </summary>
    protected static readonly bool IsTypeParamBlittableType = ValidateBlittableType(typeof(T));

    /// <summary>
    /// Example: a struct with one int and one long fields marshals to 16 bytes under default
    /// sequential layout, because of padding before the long.
    /// </summary>
    protected static long SharedMemSize => Marshal.SizeOf<T>();
    protected IntPtr SharedMemPtr { get; set; } = IntPtr.Zero;
    protected ISharedMemoryApi SharedMemoryApi { get; }
    protected FileAccess AccessMode { get; }
    protected bool SharedMemOwned { get; set; } = false;
    protected IMutex SharedMemMutex { get; set; }
    protected string SharedMemName { get; }
    protected string SharedMutexName { get; }
    private int _isDisposed = 0;

    /// <summary>
    /// Initializes shared variable object from a given shared memory file object representation.
    /// </summary>
    /// <param name="name">Name of this shared variable. A server consuming this object can refer to this shared variable using this name.</param>
    /// <param name="mode">File open mode for the memory-mapped file. If CreateNew is specified, a new shared variable will be created.
    /// If Open, a previously-created variable will be opened.</param>
    /// <param name="accessMode">Access mode for the memory-mapped file. Read gives read-only access, and ReadWrite gives read-write acccess.</param>
    public LinuxSharedVariable(IMutexFactory mutexFactory, ISharedMemoryApi sharedMemoryApi,
        string name, FileMode mode, FileAccess accessMode)
    {
        // Validate blittable characteristics; e.g. like this limitation: https://stackoverflow.com/a/56688536
        if (!IsTypeParamBlittableType)
        {
            var typeName = typeof(T).FullName;
            var failureReason = GetBlittableValidationFailureReason(typeof(T));
            throw new NotSupportedException($"Type parameter '{typeName}' is not a supported blittable type. " +
                $"{failureReason}");
        }

        ArgumentNullException.ThrowIfNull(mutexFactory);

        SharedMemoryApi = sharedMemoryApi ?? throw new ArgumentNullException(nameof(sharedMemoryApi));

        ValidateName(name, nameof(name));
        ValidateModeAndAccess(mode, nameof(mode), accessMode, nameof(accessMode));

        AccessMode = accessMode;
        Name = name;
        // Gives a POSIX shared-memory name with one leading slash; ValidateName forbids other
        // slashes, which such names do not allow.
        SharedMemName = SharedMemNamePrefix + name;
        SharedMutexName = SharedMutexPrefix + name;

        Initialize(mutexFactory, mode);
    }

    /// <summary>
    /// Name of the shared variable, which is how this shared variable is uniquely identified on the machine, and also referenced by a server sharing this variable.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Synchronized copy of shared variable contents, from the client's perspective.
    /// This will internally acquire and use a mutex to serialize access; thus, no
    /// client should have in-process access to the variable while another client is
    /// mutating it through this "Value" property, due to the serialization of access.
    /// </summary>
    public T Value
    {
        get
        {
            VerifyNotDisposed();

            LockMutex();

            T output = default(T);
            try
            {
                // The read happens under the lock, so a writer in another process cannot leave a
                // half-copied value in the result.
                output = (T)Marshal.PtrToStructure(SharedMemPtr, typeof(T));
            }
            catch (Exception ex)
            {
                HandleUnknownException(Name, ex);
                throw;
            }
            finally
            {
                UnlockMutex();
            }

            return output;
        }

        set
        {
            VerifyNotDisposed();
            VerifyWriteAccess();

            LockMutex();
            try
            {
                // The third argument is false because a blittable T owns no unmanaged memory
                // needing release before overwrite.
                Marshal.StructureToPtr(value, SharedMemPtr, false);
            }
            catch (Exception ex)
            {
                HandleUnknownException(Name, ex);
                throw;
            }
            finally
            {
                UnlockMutex();
            }
        }
    }

    /// <summary>
    /// Performs synchronized and locked update of the shared variable. Will throw an exception
    /// if called on a read-only object instance. The update function take as argument the
    /// current shared variable contents; the return value is the new shared variable contents.
    /// </summary>
    /// <param name="updateFn">Update function.</param>
    /// <returns>Shared memory variable contents, after update was applied.</returns>
    public T Update(Func<T, T> updateFn)
    {
        ArgumentNullException.ThrowIfNull(updateFn);

        VerifyNotDisposed();
        VerifyWriteAccess();

        // The read, the update function and the write all run under one lock, so no other process
        // can write between them; updateFn should be short and must not use this variable again,
        // or it would wait on the lock or release it early.
        LockMutex();

        T output = default(T);
        try
        {
            var inputData = (T)Marshal.PtrToStructure(SharedMemPtr, typeof(T));
            // If updateFn throws, nothing has been written yet and the shared contents stay as
            // they were.
            output = updateFn(inputData);
            Marshal.StructureToPtr(output, SharedMemPtr, false);
        }
        catch (Exception ex)
        {
            HandleUnknownException(Name, ex);
            throw;
        }
        finally
        {
            UnlockMutex();
        }

        return output;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Skip disposal if already disposed.
        if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 0)
        {
            if (disposing)
            {
                // Address the issues that can only happen in managed code.
                SharedMemMutex?.Dispose();
            }

            // Unmap the shared memory region, if it was mapped.
            if (SharedMemPtr != IntPtr.Zero)
            {
                // The length must match the length used in SmMap; SharedMemSize is derived from T,
                // so both calls agree.
                SharedMemoryApi.SmUnmap(SharedMemPtr, (ulong)SharedMemSize);
                SharedMemPtr = (IntPtr)0;
            }

            // Release the shared memory object, in the case of a non-client usage.
            if (SharedMemOwned)
            {
                try
                {
                    SharedMemoryApi.SmUnlink(SharedMemName);
                }
                catch
                {
                    // We can safely ignore a failure to remove the file, in case a client is holding it open.
                    // We cannot do anything more than this at this point. Just make sure this won't throw.
                }
            }
        }
    }

    ~LinuxSharedVariable()
    {
        // Make sure we don't dispose of managed objects when GCing this object instance.
        Dispose(false);
    }

    /// <summary>
    /// Example: int and double are accepted; bool, char, enums and reference types are refused, and
    /// a struct is accepted only when every field passes this check.
    /// </summary>
    protected static bool ValidateBlittableType(Type type)
    {
        // Handle primitive types - they are blittable if they're actually primitive and in the supported list.
        if (type.IsPrimitive)
        {
            // Only specific primitives are actually blittable. This excludes types like char and bool because
            // those are not blittable when marshaling, without special attributes to pair with, like MarshalAsAttribute.
            return type == typeof(byte) || type == typeof(sbyte) ||
                type == typeof(short) || type == typeof(ushort) ||
                type == typeof(int) || type == typeof(uint) ||
                type == typeof(long) || type == typeof(ulong) ||
                type == typeof(float) || type == typeof(double) ||
                type == typeof(nint) || type == typeof(nuint);
        }

        // Handle non-primitive value types (structs).
        if (type.IsValueType && !type.IsEnum)
        {
            return ValidateStructBlittability(type);
        }

        // Enums are explicitly NOT supported due to potential platform-specific size variations in underlying types.
        if (type.IsEnum)
        {
            return false;
        }

        // Reference types cannot be blittable.
        return false;
    }

    /// <summary>
    /// Struct fields are checked recursively through ValidateBlittableType; a struct that holds
    /// itself cannot be declared, so the recursion ends.
    /// </summary>
    protected static bool ValidateStructBlittability(Type structType)
    {
        try
        {
            var fields = structType.GetFields(System.Reflection.BindingFlags.Public | 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            
            // Empty structs are not blittable for our purposes.
            if (fields.Length == 0)
            {
                return false;
            }

            // Recursively validate each field type.
            foreach (var field in fields)
            {
                if (!ValidateBlittableType(field.FieldType))
                {
                    return false;
                }
            }

            // Verify the struct can be marshaled using Marshal.SizeOf as final validation.
            Marshal.SizeOf(structType);
            return true;
        }
        catch (ArgumentException)
        {
            // If reflection fails or Marshal.SizeOf fails, type is not blittable.
            return false;
        }
        catch (Exception)
        {
            // Any other exception means the type is not safely blittable.
            return false;
        }
    }

    /// <summary>
    /// Follows the same order of checks as ValidateBlittableType so the message names the first
    /// rule that failed.
    /// </summary>
    protected static string GetBlittableValidationFailureReason(Type type)
    {
        // Check for reference types.
        if (!type.IsValueType)
        {
            return "Reference types are not supported for shared memory operations.";
        }
        
        // Check for enum types.
        if (type.IsEnum)
        {
            return "Enum types are not supported due to potential platform-specific size variations.";
        }

        // Check for primitive types that are not blittable (like char, bool).
        if (type.IsPrimitive)
        {
            return $"Primitive type '{type.Name}' is not in the supported primitive type list.";
        }

        // For structs, let's trace through the field validation to find the failing field.
        var fields = type.GetFields(System.Reflection.BindingFlags.Public | 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        
        // Empty structs are not blittable for our purposes.
        if (fields.Length == 0)
        {
            return "Empty structs are not supported for shared memory operations.";
        }

        foreach (var field in fields)
        {
            if (!ValidateBlittableType(field.FieldType))
            {
                if (!field.FieldType.IsValueType)
                {
                    return $"Field '{field.Name}' of type '{field.FieldType.Name}' is a reference type, which is not blittable.";
                }
                else if (field.FieldType.IsEnum)
                {
                    return $"Field '{field.Name}' is an enum type '{field.FieldType.Name}', which is not supported.";
                }
                else
                {
                    return $"Field '{field.Name}' of type '{field.FieldType.Name}' contains non-blittable members.";
                }
            }
        }

        // Marshal.SizeOf failed, which is the final check.
        try
        {
            Marshal.SizeOf(type);
        }
        catch (ArgumentException)
        {
            return "Type cannot be marshaled - contains non-blittable characteristics not detected by field analysis.";
        }

        return "Type failed blittable validation for unknown reason.";
    }

    protected int CreateNewUniqueSharedMemory()
    {
        // O_EXCL with O_CREAT makes creation fail when the name already exists instead of silently
        // sharing another creator's segment; the owner gets read and write permission only.
        Func<int> openExclusiveNewFileWithReadWriteAccess = () => SharedMemoryApi.SmOpen(SharedMemName,
                PosixOpenFlags.O_RDWR | PosixOpenFlags.O_CREAT | PosixOpenFlags.O_EXCL | PosixOpenFlags.O_TRUNC,
                PosixFilePermissions.S_IRUSR | PosixFilePermissions.S_IWUSR);

        int sharedFd;
        try
        {
            // First try to open exclusive; this will succeed only if there is no conflict with another process.
            sharedFd = openExclusiveNewFileWithReadWriteAccess();
        }
        catch (System.IO.IOException ex) when (ex.HResult == POSIX_ERROR_EEXIST)
        {
            // Remove the file, since it shouldn't exist yet, and then re-create it.
            try
            {
                SharedMemoryApi.SmUnlink(SharedMemName);
            }
            catch (Exception ex2)
            {
                HandleUnknownException(Name, ex2);
                throw;
            }

            sharedFd = openExclusiveNewFileWithReadWriteAccess();
        }

        return sharedFd;
    }

    protected void Initialize(IMutexFactory mutexFactory, FileMode mode)
    {
        int sharedFd = InvalidFileDescriptor;
        try
        {
            // Create or open the shared memory object, force it to the right length
            // for what we'll be actually storing (the T structure), and then memory-map it.
            if (mode == FileMode.CreateNew)
            {
                // Set before creation so that a failure later in this branch still unlinks the
                // segment through the dispose path in HandleInitializationException.
                SharedMemOwned = true;

                // This is a new, exclusive file creation; remove any existing file before proceeding.
                sharedFd = CreateNewUniqueSharedMemory();

                // Set the new shared memory segment to the required length for our shared variable data: i.e. this type, T.
                SharedMemoryApi.SmFTruncate(sharedFd, SharedMemSize);

                // Create a memory map to underlying shared memory and then save the result.
                SharedMemPtr = SharedMemoryApi.SmMap(IntPtr.Zero, (ulong)SharedMemSize, PosixMemoryProtection.PROT_READ_WRITE,
                    PosixMemoryMappings.MAP_SHARED, sharedFd, 0);

                // This is a new mutex; create the mutex with the specified name.
                SharedMemMutex = mutexFactory.CreateMutex(false, SharedMutexName);
            }
            // File should open the shared memory mapped file and use that.
            else if (mode == FileMode.Open)
            {
                // There must be an existing shared memory object with this name, created by another process.
                sharedFd = SharedMemoryApi.SmOpen(SharedMemName, PosixOpenFlags.O_RDWR);

                // Create a memory map to underlying shared memory and then save the result.
                SharedMemPtr = SharedMemoryApi.SmMap(IntPtr.Zero, (ulong)SharedMemSize, PosixMemoryProtection.PROT_READ_WRITE,
                    PosixMemoryMappings.MAP_SHARED, sharedFd, 0);

                // This is an existing mutex open. Open the mutex with the specified name.
                SharedMemMutex = mutexFactory.OpenExisting(SharedMutexName);
            }
        }
        catch (Exception ex)
        {
            // By default this disposes the instance before the rethrow, so a half-initialized
            // object unmaps memory and, when it was the creator, unlinks the segment it had just
            // made.
            HandleInitializationException(Name, mode, AccessMode, ex);
            throw;
        }
        finally
        {
            if (sharedFd != InvalidFileDescriptor)
            {
                SharedMemoryApi.SmClose(sharedFd);
                sharedFd = InvalidFileDescriptor;
            }
        }
    }

    protected void LockMutex()
    {
        try
        {
            SharedMemMutex.WaitOne();
        }
        catch (AbandonedMutexException abandonedEx)
        {
            // The wait still succeeded, so the lock is held and the caller goes on; the shared
            // contents may have been left half-written by the process that died.
            HandleAbandonedMutexException(Name,
                "Abandoned mutex encountered while waiting to acquire mutex; mutex is now safely owned by this process",
                abandonedEx);
        }
        catch (ObjectDisposedException disposedEx)
        {
            // A disposed mutex here means this instance was disposed concurrently, so the error is
            // reported as disposal of the shared variable itself.
            ThrowObjectDisposedException(disposedEx);
        }
        catch (Exception ex)
        {
            HandleUnknownException(Name, ex);
            throw;
        }
    }

    private void ThrowObjectDisposedException(Exception innerEx = null) => throw new ObjectDisposedException($"Shared variable '{Name}' has been disposed", innerEx);

    protected void ValidateName(string name, string paramName)
    {
        ArgumentNullException.ThrowIfNull(name, paramName);
        // An all-whitespace name would still give a valid segment name, but it is refused so every
        // variable has a readable name.
        if ((name == string.Empty) || (name.Trim() == string.Empty))
            throw new ArgumentOutOfRangeException(paramName, "Cannot be empty or all-whitespace string");
        if (name.Contains('/'))
            throw new ArgumentOutOfRangeException(paramName, "Cannot contain '/' character");
    }

    protected void ValidateModeAndAccess(FileMode mode, string modeParamName, FileAccess accessMode, string accessModeParamName)
    {
        // Only these two modes are handled in Initialize; any other mode would leave the object
        // unmapped and without a mutex.
        if (mode != FileMode.CreateNew && mode != FileMode.Open)
            throw new ArgumentOutOfRangeException(modeParamName, "Must be either FileMode.CreateNew or FileMode.Open");
        // Only the creator sizes the segment, which needs write access.
        if ((mode == FileMode.CreateNew) && (accessMode != FileAccess.ReadWrite))
            throw new ArgumentOutOfRangeException(accessModeParamName, "When mode is FileMode.CreateNew, accessMode must be FileAccess.ReadWrite");
        if ((mode == FileMode.Open) && ((accessMode != FileAccess.Read) && (accessMode != FileAccess.ReadWrite)))
            throw new ArgumentOutOfRangeException(accessModeParamName, "When mode is FileMode.Open, accessMode must be either FileAccess.Read or FileAccess.ReadWrite");
    }

    protected void VerifyNotDisposed()
    {
        if (_isDisposed != 0)
        {
            ThrowObjectDisposedException();
        }
    }

    protected void VerifyWriteAccess()
    {
        if (AccessMode == FileAccess.Read)
            throw new NotSupportedException("Cannot update a read-only shared variable");
    }

    protected void UnlockMutex()
    {
        try
        {
            SharedMemMutex.ReleaseMutex();
        }
        catch (ObjectDisposedException disposedEx)
        {
            ThrowObjectDisposedException(disposedEx);
        }
        catch (Exception ex)
        {
            HandleUnknownException(Name, ex);
            throw;
        }
    }

    protected virtual void HandleAbandonedMutexException(string sharedVarName, string details, Exception ex)
    {
        // The default, non-derived implementation of this handler has no effect.
    }

    /// <summary>
    /// Overrides that wish to keep the object alive must avoid calling this base method, since the
    /// caller rethrows after it returns.
    /// </summary>
    protected virtual void HandleInitializationException(string sharedVarName, FileMode mode, FileAccess accessMode, Exception ex)
    {
        // Implementation note: It is safe for this object to discard and render mutex API calls inoperable.
        // But it's not safe for it to allow modification of the shared memory contents, from this process.
        // For safety, this implementation will dispose of this shared variable's contents, meaning:
        // 1) It will cease to hold on to the contained shared memory mutex and the underlying shared memory file.
        // 2) Any memory blocks that it had mapped will be unmapped/invalidated.
        //
        // If the derived class wants to not dispose the underlying data, it must not rethrow the
        // exception from the derived HandleInitializationException implementation.
        Dispose();
    }

    protected virtual void HandleUnknownException(string sharedVarName, Exception ex,
        [CallerMemberName] string callerName = null)
    {
        // The default, non-derived implementation of this handler has no effect.
    }
}
