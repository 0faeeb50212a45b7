namespace Garrolor.Game
{
    public enum ContainerStateId
    {
        Closed,
        Closing,
        Opened,
        Opening
    }
}
