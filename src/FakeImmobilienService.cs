/*
 * Supplies fixed property data without a database. Reads return ImmobilienDto.Fake, writes echo
 * their input, and no call filters by id, customer or rights.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB
{
    public class FakeImmobilienService : IImmobilienService
    {
        public async Task<ImmobilienDto?> GetSingle(int Id)
        {
            return await Task.FromResult(ImmobilienDto.Fake);
        }

        public async Task<List<ImmobilienDto>> Get(params int[] Ids)
        {
            return await Task.FromResult((List<ImmobilienDto>)[ImmobilienDto.Fake]);
        }
        public async Task<List<ImmobilienDto>> GetImmoKunden(decimal kid)
        {
            // Two entries for any customer id, so list handling with more than one property can be
            // exercised.
            return await Task.FromResult((List<ImmobilienDto>)[ImmobilienDto.Fake, ImmobilienDto.Fake]);
        }
        public async Task<ImmobilienDto> Update(ImmobilienDto dto)
        {
            return await Task.FromResult(dto);
        }

        public Task<ImmobilienDto> Create(ImmobilienDto dto)
        {
            // Mutates the caller's dto and returns it, giving every created property id 1.
            dto.Id = 1;
            return Task.FromResult(dto);
        }

        public Task<decimal?> DeleteEigentuemer(int immobilienId, decimal personenId)
        {
            // Echoes the person id, the same result the database service returns after a
            // successful delete.
            return Task.FromResult((decimal?)personenId);
        }
    }
}
