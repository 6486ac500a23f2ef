// Stand-in for the RSG.Promise library (not served by this machine's package registry): a promise of one
// value with the resolver constructor, Then (chaining to another promise) and Done, what the AB backends use.
namespace RSG
{
    using System;
    using System.Collections.Generic;

    public interface IPromise<PromisedT>
    {
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);

        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);
    }

    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        bool settled;
        PromisedT value;
        Exception rejection;
        readonly List<Action> handlers = new List<Action>();

        public Promise()
        {
        }

        /// <summary>Runs the resolver at once; an exception it throws rejects the promise.</summary>
        public Promise(Action<Action<PromisedT>, Action<Exception>> resolver)
        {
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                Reject(ex);
            }
        }

        public void Resolve(PromisedT resolvedValue)
        {
            Settle(resolvedValue, null);
        }

        public void Reject(Exception ex)
        {
            Settle(default(PromisedT), ex);
        }

        void Settle(PromisedT resolvedValue, Exception ex)
        {
            // A second Resolve or Reject is ignored here and has no effect, whereas RSG.Promise
            // throws when a promise that has already settled is resolved or rejected again.
            if (settled)
                return;
            settled = true;
            value = resolvedValue;
            rejection = ex;
            foreach (Action handler in handlers)
                handler();
            handlers.Clear();
        }

        void OnSettled(Action handler)
        {
            if (settled)
                handler();
            else
                handlers.Add(handler);
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved)
        {
            var result = new Promise<ConvertedT>();
            Done(resolved =>
            {
                try
                {
                    onResolved(resolved).Done(result.Resolve, result.Reject);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            }, result.Reject);
            return result;
        }

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            OnSettled(() =>
            {
                if (rejection == null)
                    onResolved(value);
                else
                    onRejected(rejection);
            });
        }
    }
}
