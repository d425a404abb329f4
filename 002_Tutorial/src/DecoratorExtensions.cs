using System;

public static class DecoratorExtensions
{
    //check if decorators chained by topDecorator have decorator among them
    public static bool HasDecorator<TDecorator, TDecorated>(this IDecorator<TDecorated> topDecorator) where TDecorator : IDecorator<TDecorated>, TDecorated
    {
        while(true) 
        {
            if(typeof(TDecorator).IsAssignableFrom(topDecorator.GetType())){ return true; }

            topDecorator = topDecorator.Decorated as IDecorator<TDecorated>;

            // The chain ends at the first inner object that is not a decorator.
            if(topDecorator == null){ break; }
        }

        return false;
    }

    //Removes the first decorator of type TDecorator that is chained to the passed top most decorator, 
    //Either re chaining the decorators around it, or disabling the top most one and returning what it decorated
    public static TDecorated RemoveDecorator<TDecorator, TDecorated>(this IDecorator<TDecorated> topDecorator)
                                                                                    where TDecorator : IDecorator<TDecorated>, TDecorated
    {
        // Removes the first match by type, counting from the top.
        return topDecorator.RemoveDecoratorInternal<TDecorator, TDecorated>((IDecorator<TDecorated> currentDecorator) 
                                                                                => typeof(TDecorator).IsAssignableFrom(currentDecorator.GetType()));
    }

    public static TDecorated RemoveDecorator<TDecorator, TDecorated>(this IDecorator<TDecorated> topDecorator, IDecorator<TDecorated> decorator)
                                                                                    where TDecorator : IDecorator<TDecorated>, TDecorated
    { 
        // Matches by reference, so only that exact instance is removed.
        return topDecorator.RemoveDecoratorInternal<TDecorator, TDecorated>((IDecorator<TDecorated> currentDecorator) 
                                                                                => currentDecorator == decorator);
    }

    private static TDecorated RemoveDecoratorInternal<TDecorator, TDecorated>(this IDecorator<TDecorated> topDecorator, Func<IDecorator<TDecorated>, bool> shouldUnchainThis)
                                                                                        where TDecorator : IDecorator<TDecorated>, TDecorated
    {
        IDecorator<TDecorated> prevDecorator = null;
        IDecorator<TDecorated> currentDecorator = topDecorator;

        do //find top most decorator to remove
        {
            // Stops at the first match from the top, so lower matches stay.
            if(shouldUnchainThis(currentDecorator)) { break; }
            
            prevDecorator = currentDecorator;
            currentDecorator = currentDecorator.Decorated as IDecorator<TDecorated>;

        } while(currentDecorator != null);
        

        // If the top itself matches, there is nothing above to relink; the caller must keep the
        // returned inner object in place of the disabled top.
        if(currentDecorator != null && currentDecorator.Equals(topDecorator))
        {
            var decorate = topDecorator.Decorated;
            topDecorator.Disable();
            return decorate;
        }
        else if(currentDecorator != null) //remove passed top most in chain
        {
            // Relinks the parent past the match before disabling it, since Disable clears its
            // link.
            prevDecorator.UnchainChildDecorator();
            currentDecorator.Disable();
        }

        // With no match the chain is returned unchanged.
        return (TDecorated)topDecorator;
    }
}
