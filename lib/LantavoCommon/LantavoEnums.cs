namespace De.Lantavo.Common
{
    public enum LantavoFullPartialMode
    {
        Full,
        Partial
    }

    public enum LantavoSelectionMode
    {
        None,
        All,
        Invert
    }

    public enum LantavoSslUsage
    {
        Off,
        Mandatory,
        WhatEver
    }

    /// <summary>
    /// State of a connection as the server reports it.
    /// </summary>
    public enum LantavoConnectionState
    {
        Unknown,
        Connecting,
        Connected,
        Failed
    }

    /// <summary>
    /// State of a connection test as a screen shows it.
    /// </summary>
    public enum LantavoConnectionTestState
    {
        Unknown,
        IsBusy,
        IsOk,
        IsError
    }

    public enum LantavoIdleProgressState
    {
        CanStart,
        IsBusy
    }

    public enum LantavoCardType
    {
        StandardSqlite,
        Mifare,
        MifareClassic1k,
        IS911,
        Siemens,
        DirectSelect_Siedle,
        KeysIndividual_Siedle,
        KeysInverted_KIAG,
        KeysMock_CardLink,
        EtfelDecimal_Siedle,
        SchmidtDecimal_Schmidt
    }

    /// <summary>
    /// Which MIFARE key authenticates a read: key A, key B, or A and then B.
    /// </summary>
    public enum LantavoCardKeyMode
    {
        KeyA,
        KeyB,
        BothKeys
    }
}
