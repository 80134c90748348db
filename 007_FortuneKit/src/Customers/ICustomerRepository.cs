/*
 * The port behind the customer use cases, and the use cases themselves. Every use case is a thin
 * call into the repository; the store is always initialized before it is queried.
 */
namespace FortuneKit.Application.Customers;

/// <summary>顧客と鑑定セッションの保存先。</summary>
public interface ICustomerRepository
{
    /// <summary>表がなければ作る（何度呼んでもよい）。</summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Each row's LastReadingTheme is the Theme of that customer's newest session, so results
    /// change as sessions are recorded through CreateReadingSessionAsync.
    /// </summary>
    Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default);
    /// <summary>登録した顧客（ID はストアが採番）。</summary>
    Task<CustomerListItemDto> CreateAsync(CreateCustomerRequest request, CancellationToken cancellationToken = default);
    /// <summary>登録時と同じ項目で置き換える。</summary>
    Task UpdateAsync(string customerId, CreateCustomerRequest request, CancellationToken cancellationToken = default);
    /// <summary>顧客と、その顧客の鑑定セッションをすべて削除する。</summary>
    Task DeleteAsync(string customerId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The stored Theme becomes the customer's LastReadingTheme in search rows while this is their
    /// newest session; CreatedAt is set by the store, not the caller.
    /// </summary>
    Task<ReadingSessionDto> CreateReadingSessionAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken = default);
    /// <summary>新しい順に最大 limit 件。</summary>
    Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit, CancellationToken cancellationToken = default);
}

/// <summary>顧客ストアを初期化する。</summary>
public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// No cancellation token is passed, so the default applies; the repository documents
    /// InitializeAsync as repeatable, so calling this more than once is allowed.
    /// </summary>
    public Task ExecuteAsync() => repository.InitializeAsync();
}

/// <summary>顧客を検索する。</summary>
public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// The query is handed on unchanged; an empty Text is documented to match every customer.
    /// </summary>
    public Task<IReadOnlyList<CustomerListItemDto>> ExecuteAsync(CustomerSearchQuery query) => repository.SearchAsync(query);
}

/// <summary>顧客を登録する。</summary>
public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// The returned item holds the store-assigned ID that update, delete and session calls need.
    /// </summary>
    public Task<CustomerListItemDto> ExecuteAsync(CreateCustomerRequest request) => repository.CreateAsync(request);
}

/// <summary>顧客情報を更新する。</summary>
public sealed class UpdateCustomerUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// The whole record is replaced, so a caller changing one field must send the others unchanged.
    /// </summary>
    public Task ExecuteAsync(string customerId, CreateCustomerRequest request) => repository.UpdateAsync(customerId, request);
}

/// <summary>顧客を削除する（鑑定履歴も削除）。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// The customer's reading sessions are deleted along with the customer.
    /// </summary>
    public Task ExecuteAsync(string customerId) => repository.DeleteAsync(customerId);
}

/// <summary>鑑定セッションを記録する。</summary>
public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    public Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request) => repository.CreateReadingSessionAsync(request);
}

/// <summary>顧客の鑑定履歴を新しい順に返す。</summary>
public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// At most limit sessions come back, newest first.
    /// </summary>
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit) => repository.ListReadingSessionsAsync(customerId, limit);
}
