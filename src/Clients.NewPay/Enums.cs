namespace Clients.NewPay.Enums
{
    /// <summary>
    /// Результат запроса к сервису ZendeNix.
    /// </summary>
    public enum ResponseCode
    {
        Ok = 0,
        /// <summary>
        /// Alias of Ok; both are 0 and compare equal.
        /// </summary>
        Success = Ok,
        Error = 1,
    }

    /// <summary>
    /// Код ошибки сервиса ZendeNix; прочие коды сервис передает числом.
    /// </summary>
    public enum ResponseCodeError
    {
        None = 0,
        /// <summary>
        /// Alias of None; both are 0.
        /// </summary>
        NoError = None,
        OperationAlreadyStatusCancel = 1,
        OperationNotFounded = 2,
    }
}
