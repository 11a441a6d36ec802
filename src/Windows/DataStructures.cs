namespace MOP
{
}
