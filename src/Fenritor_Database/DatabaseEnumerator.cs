namespace Dravenex.Database
{
}
