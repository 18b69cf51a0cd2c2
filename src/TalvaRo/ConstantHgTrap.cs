namespace TalvaRo;

public partial class ConstantHgTrap
{
}
