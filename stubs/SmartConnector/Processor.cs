// Stand-in for SmartConnector's processor base class: what the host calls to run a processor.
using Mongoose.Common;
using SxL.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;

namespace Mongoose.Process
{
    public abstract class Processor : IDisposable
    {
        /// <summary>
        /// Cancelled by the host to stop the run.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Validates the configuration and runs the processor only when no property fails.
        /// </summary>
        public IEnumerable<Prompt> Execute()
        {
            var prompts = Validate(this, GetType().Name).ToList();
            return prompts.Any() ? prompts : Execute_Subclass();
        }

        protected abstract IEnumerable<Prompt> Execute_Subclass();

        protected void CheckCancellationToken()
        {
            CancellationToken.ThrowIfCancellationRequested();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private static IEnumerable<Prompt> Validate(object instance, string path)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(instance, new ValidationContext(instance), results, true);
            var prompts = results.Select(x => new Prompt { Message = path + ": " + x.ErrorMessage, Severity = PromptSeverity.MayNotContinue });
            foreach (var property in instance.GetType().GetProperties())
            {
                if (property.GetValue(instance) is ITraversable child)
                {
                    prompts = prompts.Concat(Validate(child, path + "." + property.Name));
                }
            }
            return prompts;
        }
    }
}
