namespace TalvaRo
{
    public partial class CedarDBData : System.IDisposable, ICedarDB
    {
    }
}
