public class Spaceships
{
    private static Spaceships _instance;
    public static Spaceships instance => _instance ?? (_instance = new Spaceships());
    private Spaceship ship = new Spaceship();

    // The player's ship.
    public Spaceship get()
    {
        return ship;
    }
}

public class Spaceship
{
    // The award of the player's progress: their star total.
    public int calcAward()
    {
        return Stars.instance.get();
    }
}
